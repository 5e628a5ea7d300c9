/*
 * Shared helpers: a fresh temp device folder handed to Host, files written into it, subtitle
 * reading on a pool thread, steps run under another culture, ffmpeg runs, and a sample ASS script.
 * Parallel runs are off for the assembly because the tests share Host's device folder, Settings
 * and environment variables.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyvaRex.Tests
{
    // A fresh device folder for each test, and files the tests make
    public static class Device
    {
        public static string Fresh()
        {
            // The N format writes the GUID as 32 hex digits, so each call names a new folder.
            string dir = Path.Combine(Path.GetTempPath(), "cyvarex-test-" + Guid.NewGuid().ToString("N"));
            Host.UseDevice(dir);
            return dir;
        }

        public static string File(string name, string content)
        {
            // Files land in Host.DeviceDir, so a device must be set first. WriteAllText creates no
            // folders, so a name with a subfolder needs that folder to exist.
            string path = Path.Combine(Host.DeviceDir, name);
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        // Read off the main thread, as the test thread carries the app's main-thread context
        public static CyvaRex.Subtitle.SubtitleData Read(string path) => System.Threading.Tasks.Task.Run(() => CyvaRex.Helpers.SubtitleHelper.ParseSubtitle(path)).Result;

        // Steps as a phone whose locale is another one does them
        public static void InLocale(string name, Action steps)
        {
            // Kept so the finally block restores it even when an assertion inside steps throws.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(name);
            try
            {
                steps();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        public static void Ffmpeg(string args)
        {
            var process = Process.Start(new ProcessStartInfo("ffmpeg", "-nostdin -loglevel error -y " + args) { RedirectStandardError = true });
            // Stderr is read to its end before WaitForExit so that a full pipe cannot stall the
            // process.
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, error);
        }

        /// <summary>
        /// One style, Main, and three events: a Dialogue, a Comment, and a Dialogue with no style
        /// and a \b1 block.
        /// </summary>
        public const string Ass = @"[Script Info]
; made by a test
Title: Test file
ScriptType: v4.00+
WrapStyle: 1
PlayResX: 640
PlayResY: 360
ScaledBorderAndShadow: no
YCbCr Matrix: TV.709
Original Script: Ana
Original Translation: Ben
Original Editing: Cleo
Original Timing: Dan
Synch Point: Start
Script Updated By: Eve
Update Details: Fixes

[V4+ Styles]
Format: Name, Fontname, Fontsize, PrimaryColour, SecondaryColour, OutlineColour, BackColour, Bold, Italic, Underline, StrikeOut, ScaleX, ScaleY, Spacing, Angle, BorderStyle, Outline, Shadow, Alignment, MarginL, MarginR, MarginV, Encoding
Style: Main,Arial,48,&H80FF0000,&H000000FF,&H00000000,&H00102030,-1,0,-1,0,100,90,1.5,10,3,2,1,8,11,12,13,1

[Events]
Format: Layer, Start, End, Style, Name, MarginL, MarginR, MarginV, Effect, Text
Dialogue: 1,0:00:01.00,0:00:02.50,Main,Ana,1,2,3,Fx,Hello, world\Nsecond line
Comment: 0,0:00:03.00,0:00:04.00,Main,,0,0,0,,a note
Dialogue: 0,0:00:05.10,1:02:03.45,,,0,0,0,,{\b1}Bold text
";
    }
}
