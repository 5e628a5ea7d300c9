/*
 * Makes sure an ffmpeg executable sits in the app data directory, then runs it as a child process
 * with one argument string. When the file is missing or empty, it is copied from an asset picked
 * by the device's CPU ABI. Run calls Init, then moves the blocking _Run onto a thread-pool task
 * and passes its exit code or exception back through a TaskCompletionSource. _Run throws away
 * stdout, sends each stderr line to the logger on a background task, and polls for exit. A shared
 * finished flag is set one minute after a line starting with "final ratefactor:"; it ends the
 * wait, and the process is killed if still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Android.Views;
using CyvaRex.Helpers;

namespace CyvaRex.FFMpeg.Core
{
    public static class Library
    {
        public static readonly string PathToBinary = Path.Combine(AndroidHelper.DataDir, "ffmpeg");

        public static void Init()
        {
            // Init runs on every Run call. When the binary already exists, it only reapplies the
            // permissions: read, write and execute on the directory, and read and execute without
            // write on the binary.
            if (IsBinaryInstalled)
            {
                AndroidHelper.SetFilePermissions(AndroidHelper.DataDir, canRead: true, canWrite: true, canExecute: true);
                AndroidHelper.SetFilePermissions(PathToBinary, canRead: true, canWrite: false, canExecute: true);
                return;
            }
            
            // Prefers the first 32-bit ABI and falls back to the first supported ABI, so the asset
            // name is "ffmpeg_" plus that ABI string.
            string arch = Android.OS.Build.Supported32BitAbis.FirstOrDefault() ?? Android.OS.Build.SupportedAbis.First();
            using (Stream stream = Android.App.Application.Context.Assets.Open("ffmpeg_" + arch))
            using (FileStream file = File.Create(PathToBinary + ".part"))
            {
                stream.CopyTo(file);
            }
            // Copying into a ".part" file and then moving it over the final name means
            // PathToBinary only appears once the copy is complete.
            File.Move(PathToBinary + ".part", PathToBinary, true);
            AndroidHelper.SetFilePermissions(AndroidHelper.DataDir, canRead: true, canWrite: true, canExecute: true);
            AndroidHelper.SetFilePermissions(PathToBinary, canRead: true, canWrite: false, canExecute: true);
        }

        /// <summary>
        /// An empty file counts as not installed, so Init copies the asset again.
        /// </summary>
        public static bool IsBinaryInstalled => File.Exists(PathToBinary) && new FileInfo(PathToBinary).Length > 0;

        public async static System.Threading.Tasks.Task<int> Run(string cmd, Action<string> logger = null)
        {
            try
            {
                Init();
                var source = new System.Threading.Tasks.TaskCompletionSource<int>();
                await System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        int result = _Run(cmd, logger);
                        source.SetResult(result);
                    }
                    catch (Exception e)
                    {
                        source.SetException(e);
                    }
                });

                return await source.Task;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static int _Run(string cmd, Action<string> logger = null)
        {
            ProcessStartInfo info = new ProcessStartInfo(PathToBinary, cmd);
            info.RedirectStandardError = true; // ffmpeg output is in standard error
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false; // cannot use shell execute if i/o is redirected
            Process process = new Process
            {
                StartInfo = info
            };
            
            bool finished = false;

            process.Start();
            // Stdout is read into Stream.Null so its pipe cannot fill up and block the process;
            // the returned task is not awaited.
            process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);

            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    using (StreamReader errorReader = process.StandardError)
                    {
                        StringBuilder errorOutput = new StringBuilder();
                        // Reading stops at end of stream or once finished is set. Any exception in
                        // the reader is swallowed and only stops the logging.
                        while (!finished)
                        {
                            string line = errorReader.ReadLine();
                            if (line == null)
                            {
                                break;
                            }

                            logger?.Invoke(line);

                            errorOutput.Append(line);

                            if (line.StartsWith("final ratefactor:"))
                            {
                                System.Threading.Tasks.Task.Run(async () =>
                                {
                                    await System.Threading.Tasks.Task.Delay(TimeSpan.FromMinutes(1));
                                    finished = true;
                                });
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
            });

            // Each WaitForExit(10000) blocks for at most 10 s, so the loop leaves up to 10 s after
            // finished is set. For example, a "final ratefactor:" line at time t sets finished at
            // t+60 s, and the loop exits by about t+70 s.
            while (!finished)
            {
                process.WaitForExit(10000);
                if (process.HasExited)
                {
                    break;
                }
            }

            // The process can still be running here only when finished was set first. Killing it
            // and then waiting makes ExitCode readable.
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }

            return process.ExitCode;
        }

        /// <summary>
        /// Blocks the caller and ignores the exit code. Unlike Run, it does not call Init, so the
        /// binary must already be installed.
        /// </summary>
        public static void RunSynchronous(string cmd)
        {
            _Run(cmd);
        }
    }
}
