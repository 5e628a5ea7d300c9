// Stand-in for android.media: MediaExtractor/MediaFormat and MediaMetadataRetriever read the real file through ffprobe and ffmpeg.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content;
using Android.Graphics;
using SkiaSharp;

namespace Android.Media
{
    internal static class Probe
    {
        public static byte[] Run(string program, params string[] args)
        {
            var info = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in args) info.ArgumentList.Add(arg);
            using (var process = Process.Start(info))
            using (var output = new MemoryStream())
            {
                var error = process.StandardError.ReadToEndAsync();
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();
                if (process.ExitCode != 0) throw new Java.IO.IOException(error.Result, null);
                return output.ToArray();
            }
        }

        public static JsonElement Json(string path, string entries) =>
            JsonDocument.Parse(Run("ffprobe", "-v", "error", "-show_entries", entries, "-of", "json", path)).RootElement;

        public static double Duration(string path) =>
            double.Parse(Json(path, "format=duration").GetProperty("format").GetProperty("duration").GetString(), CultureInfo.InvariantCulture);
    }

    public class MediaFormat : Java.Lang.Object
    {
        public const string KeyMime = "mime";
        public const string KeyWidth = "width";
        public const string KeyHeight = "height";
        public const string KeyFrameRate = "frame-rate";

        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public bool ContainsKey(string name) => Values.ContainsKey(name);
        public string GetString(string name) => Values.TryGetValue(name, out object v) ? v as string : null;
        public int GetInteger(string name) => Convert.ToInt32(Values[name]);
        public float GetFloat(string name) => Convert.ToSingle(Values[name]);
    }

    public class MediaExtractor : Java.Lang.Object
    {
        private readonly List<MediaFormat> tracks = new List<MediaFormat>();

        public int TrackCount => tracks.Count;

        public MediaFormat GetTrackFormat(int index) => tracks[index];

        public void Release() => tracks.Clear();

        public void SetDataSource(string path)
        {
            tracks.Clear();
            foreach (JsonElement stream in Probe.Json(path, "stream=codec_type,codec_name,width,height,avg_frame_rate").GetProperty("streams").EnumerateArray())
            {
                var format = new MediaFormat();
                string type = stream.GetProperty("codec_type").GetString();
                // The subtype is the ffprobe codec name, so H.264 video reads video/h264 here,
                // where Android gives video/avc. Subtitle streams become text/ followed by the
                // codec name.
                format.Values[MediaFormat.KeyMime] = (type == "subtitle" ? "text" : type) + "/" + (stream.TryGetProperty("codec_name", out var codec) ? codec.GetString() : "unknown");
                if (stream.TryGetProperty("width", out var width)) format.Values[MediaFormat.KeyWidth] = width.GetInt32();
                if (stream.TryGetProperty("height", out var height)) format.Values[MediaFormat.KeyHeight] = height.GetInt32();
                if (type == "video" && stream.TryGetProperty("avg_frame_rate", out var rate) && rate.GetString().Split('/') is string[] parts && parts.Length == 2 && parts[1] != "0")
                    format.Values[MediaFormat.KeyFrameRate] = float.Parse(parts[0], CultureInfo.InvariantCulture) / float.Parse(parts[1], CultureInfo.InvariantCulture);
                tracks.Add(format);
            }
        }
    }

    public enum Option
    {
        PreviousSync = 0,
        NextSync = 1,
        ClosestSync = 2,
        Closest = 3
    }

    public class MediaMetadataRetriever : Java.Lang.Object
    {
        private string path;

        /// <summary>
        /// Only the URI's path is kept, so only file paths work; Android also resolves content URIs
        /// through the context.
        /// </summary>
        public void SetDataSource(Context context, Android.Net.Uri uri) { path = uri.Path; }

        // The frame at timeUs (microseconds), scaled to the size asked, decoded by ffmpeg
        public Bitmap GetScaledFrameAtTime(long timeUs, Option option, int dstWidth, int dstHeight)
        {
            // The option is ignored: ffmpeg seeks to the exact time and then stretches the frame
            // to the given size. Android picks the frame by the option and keeps the aspect ratio.
            byte[] rgba = Probe.Run("ffmpeg", "-v", "error", "-ss", (timeUs / 1e6).ToString(CultureInfo.InvariantCulture), "-i", path,
                "-frames:v", "1", "-s", $"{dstWidth}x{dstHeight}", "-f", "rawvideo", "-pix_fmt", "rgba", "-");
            if (rgba.Length < dstWidth * dstHeight * 4) return null;
            var bitmap = Bitmap.CreateBitmap(dstWidth, dstHeight, Bitmap.Config.Argb8888);
            System.Runtime.InteropServices.Marshal.Copy(rgba, 0, bitmap.Sk.GetPixels(), dstWidth * dstHeight * 4);
            return bitmap;
        }
    }
}
