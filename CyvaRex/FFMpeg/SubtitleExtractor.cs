/*
 * Extracts the first subtitle stream of a media file into an .ass file in the external cache
 * directory by running ffmpeg. Each stderr line is scanned for a "Duration:" value, which is kept
 * as the total, and a "time=" value, which is reported with that total in milliseconds. The result
 * is the output path when a non-empty file exists, otherwise null. ffmpeg's exit code is not
 * checked, and any exception is wrapped in one with a user-facing message.
 */
using System;

using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using CyvaRex.FFMpeg.Core;
using Process = System.Diagnostics.Process;
using Thread = System.Threading.Thread;

namespace CyvaRex.FFMpeg
{
    public static class SubtitleExtractor
    {
        public static async System.Threading.Tasks.Task<string> ConvertFileAsync(string path, Action<string> logger = null, Action<int, int> onProgress = null)
        {
            try
            {
                string fileName = Path.GetFileNameWithoutExtension(path);

                // The name is the input file name without its extension, so two inputs with the
                // same base name write to the same file; -y lets ffmpeg overwrite it.
                string outputPath = Path.Combine(Application.Context.ExternalCacheDir.AbsolutePath, fileName + ".ass");
                
                List<string> args = new List<string>();
                args.Add("-y");
                args.Add("-i");
                args.Add(QuoteArgument(path));
                args.Add("-map 0:s:0");
                args.Add(QuoteArgument(outputPath));

                // Stays 0 until a Duration line has been parsed, so early progress calls get 0 as
                // the total.
                int total = 0;
                
                await Library.Run(String.Join(" ", args), (s) =>
                {
                    logger?.Invoke(s);

                    var dur = ParseTime(s, "Duration:", ",");
                    if (dur != -1)
                    {
                        total = dur;
                    }
                    var time = ParseTime(s, "time=", " bitrate=");
                    if (time == -1)
                    {
                        return;
                    }
                    onProgress?.Invoke(time, total);
                });

                return File.Exists(outputPath) && new FileInfo(outputPath).Length > 0 ? outputPath : null;
            }
            catch (Exception e)
            {
                throw new Exception("FFmpeg could not process the video. Please make sure that the video contains a subtitle track.", e);
            }
        }

        /// <summary>
        /// Wraps the value in double quotes and backslash-escapes inner quotes, so a"b becomes
        /// "a\"b". This keeps paths with spaces as one argument when the command string is split.
        /// </summary>
        static string QuoteArgument(string value)
        {
            return "\"" + value.Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Takes the text between start and the next end after it, matching both while ignoring
        /// case, and returns -1 if either is missing. For example, "Duration: 00:01:02.50, start"
        /// gives 62500.
        /// </summary>
        static int ParseTime(string text, string start, string end)
        {
            int index1 = text.IndexOf(start, StringComparison.OrdinalIgnoreCase);
            if (index1 == -1)
            {
                return -1;
            }

            text = text.Substring(index1 + start.Length);
            int index2 = text.IndexOf(end, StringComparison.OrdinalIgnoreCase);
            if (index2 == -1)
            {
                return -1;
            }

            text = text.Substring(0, index2);

            return GetTimeMsec(text);
        }

        /// <summary>
        /// Seconds are parsed in the invariant culture and the milliseconds are truncated, not
        /// rounded. For example, "00:01:02.50" gives 0 + 60000 + 2500 = 62500.
        /// </summary>
        static int GetTimeMsec(string time)
        {
            time = time.Trim();

            var tokens = time.Split(':');

            // "N/A" where ffmpeg knows no time
            if (tokens.Length != 3 || !int.TryParse(tokens[0], out int hr) || !int.TryParse(tokens[1], out int min) ||
                !float.TryParse(tokens[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float sec))
            {
                return -1;
            }
            int msec = (int) (sec * 1000);

            return (hr * 3600000) + (min * 60000) + msec;
        }
    }
}
