/*
 * Maps a file extension to a SubtitleFormat, and a format to a new parser or writer. These are
 * used to read a subtitle file as UTF-8 or to write one, with the path's extension choosing the
 * format. Before a save, CheckSaveCompatibilities warns in a dialog about data the target format
 * cannot hold, and only then runs the save action. FirstQuartile is a standalone statistics helper
 * for arrays of doubles.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using CyvaRex.Subtitle;
using CyvaRex.Subtitle.Parser;
using CyvaRex.Subtitle.Writer;

namespace CyvaRex.Helpers
{
    public static class SubtitleHelper
    {
        /// <summary>
        /// Matches the extension including its leading dot and ignoring case, so ".SRT" gives
        /// SubRipText. An unknown extension, or null (ToLower throws and the catch rethrows), ends
        /// in the same "Invalid Subtitle Extension" exception.
        /// </summary>
        public static SubtitleFormat GetFormat(this string extension)
        {
            try
            {
                switch (extension.ToLower())
                {
                    case ".ass":
                        return SubtitleFormat.AdvancedSubStationAlpha;
                    case ".srt":
                        return SubtitleFormat.SubRipText;
                    case ".vtt":
                        return SubtitleFormat.WebVideoTextTracks;
                    case ".bin":
                        return SubtitleFormat.Binary;
                    default:
                        throw new Exception("Invalid Subtitle Extension");
                }
            }
            catch
            {
                throw new Exception("Invalid Subtitle Extension");
            }
        }

        /// <summary>
        /// Returns a new parser on every call; any value outside the four known formats throws
        /// ArgumentOutOfRangeException. GetWriter below uses the same mapping.
        /// </summary>
        public static ISubtitlesParser GetParser(SubtitleFormat format)
        {
            switch (format)
            {
                case SubtitleFormat.AdvancedSubStationAlpha:
                    return new AssParser();
                case SubtitleFormat.SubRipText:
                    return new SrtParser();
                case SubtitleFormat.WebVideoTextTracks:
                    return new VttParser();
                case SubtitleFormat.Binary:
                    return new BinParser();
                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, null);
            }
        }

        public static ISubtitlesWriter GetWriter(SubtitleFormat format)
        {
            switch (format)
            {
                case SubtitleFormat.AdvancedSubStationAlpha:
                    return new AssWriter();
                case SubtitleFormat.SubRipText:
                    return new SrtWriter();
                case SubtitleFormat.WebVideoTextTracks:
                    return new VttWriter();
                case SubtitleFormat.Binary:
                    return new BinWriter();
                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, null);
            }
        }

        /// <summary>
        /// Only SubRip and WebVTT targets collect warnings, with one line each for comment events,
        /// attachments and styles if present. With any warning, the dialog's OK button runs action
        /// and Cancel does nothing. With none, action runs at once with a null sender and null
        /// arguments, so it must not rely on them.
        /// </summary>
        public static void CheckSaveCompatibilities(Activity activity, SubtitleData data, SubtitleFormat targetFormat, EventHandler<Android.Content.DialogClickEventArgs> action)
        {
            string message = string.Empty; 
            
            switch (targetFormat)
            {
                case SubtitleFormat.SubRipText:
                case SubtitleFormat.WebVideoTextTracks:
                    if (data.Items.Count(item => item.EventType == EventType.Comment) > 0)
                    {
                        message +=
                            "• This format does not support comments. Comment-type events will not be included in this new file\n";
                    }
                    if (data.Attachments.Count > 0)
                    {
                        message +=
                            "• This format does not support attachments. Your attachments will not be included in this new file\n";
                    }
                    if (data.Styles.Count > 0)
                    {
                        message +=
                            "• This format does not support styles. Your styles will not be included in this new file\n";
                    }
                    
                    break;
                case SubtitleFormat.AdvancedSubStationAlpha:
                    break;
                case SubtitleFormat.Binary:
                    break;
            }

            if (message != string.Empty)
            {
                new AlertDialog.Builder(activity)
                    .SetTitle("Compatibility Warning")
                    .SetMessage(message)
                    .SetPositiveButton("OK", action)
                    .SetNegativeButton("Cancel", (object a, Android.Content.DialogClickEventArgs b) => { })
                    .Show();
            }
            else
            {
                action(null, null);
            }
        }
        
        
        public static async Task<SubtitleData> ParseSubtitle(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                // An unknown extension throws before any parsing. The file stays open until
                // parsing and the one-second delay after it have both finished.
                var parser = GetParser(GetFormat(Path.GetExtension(path)));
                var result = await parser.ParseStream(stream, System.Text.Encoding.UTF8);
                await Task.Delay(1000);
                return result;
            }
        }

        /// <summary>
        /// The extension of the target path alone decides which writer is used.
        /// </summary>
        public static async Task WriteSubtitle(this SubtitleData data, string path)
        {
            var writer = GetWriter(GetFormat(Path.GetExtension(path)));
            await writer.Write(data, path);
        }
        
        /// <summary>
        /// Sorts the caller's array in place and interpolates between neighbouring values when the
        /// position is fractional. For example, n = 7 gives position 2, the second smallest value;
        /// n = 6 gives 1.75, so 0.25 of the first plus 0.75 of the second; n = 1 or 2 gives the
        /// smallest. Null or empty input returns 0.
        /// </summary>
        public static double FirstQuartile(this double[] sourceNumbers)
        {
            if (sourceNumbers == null || sourceNumbers.Length == 0) return 0;
            Array.Sort(sourceNumbers);
            int size = sourceNumbers.Length;
            // 1-based position of the first quartile, (n + 1) / 4, at least the first number
            double position = Math.Max(1, (size + 1) / 4d);
         
            if (position % 1 == 0)
                return sourceNumbers[(int)position - 1];
            double fraction = position % 1;
            double whole = position - fraction;
            return sourceNumbers[(int)whole - 1] * (1 - fraction) + sourceNumbers[(int)whole] * fraction;
        }
    }
}
