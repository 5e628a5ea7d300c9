/*
 * Reads a whole SubRip text into memory and makes one dialogue item for each timing line it finds.
 * Line endings are unified to \n first. Lines that do not match TimeLine, such as cue numbers, are
 * skipped. After a match, the following non-blank lines become the item's text, joined with \N,
 * and GetTime turns both captured times into milliseconds.
 */
using CyvaRex.Subtitle;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CyvaRex.Subtitle.Parser
{
    public class SrtParser : ISubtitlesParser
    {
        /// <summary>
        /// Hours take any number of digits, and the fraction follows a comma or a dot with one to
        /// three digits; anything after the end time is ignored.
        /// </summary>
        private static readonly Regex TimeLine = new Regex(@"^\s*(\d+):(\d{1,2}):(\d{1,2})[,.](\d{1,3})\s*-->\s*(\d+):(\d{1,2}):(\d{1,2})[,.](\d{1,3})");

        public async Task<SubtitleData> ParseStream(Stream stream, System.Text.Encoding encoding)
        {
            string content;
            using (StreamReader reader = new StreamReader(stream, encoding, true))
            {
                content = await reader.ReadToEndAsync();
            }

            SubtitleData data = new SubtitleData { Format = SubtitleFormat.SubRipText };
            string[] lines = content.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                Match match = TimeLine.Match(lines[i]);
                if (!match.Success)
                {
                    continue;
                }

                List<string> text = new List<string>();
                while (i + 1 < lines.Length && lines[i + 1].Trim().Length > 0)
                {
                    text.Add(lines[++i]);
                }

                data.Items.Add(new SubtitleItem
                {
                    StartTime = GetTime(match, 1),
                    EndTime = GetTime(match, 5),
                    Text = string.Join("\\N", text),
                    EventType = EventType.Dialogue
                });
            }
            return data;
        }

        private static int GetTime(Match match, int group)
        {
            // Only the last of the four groups is padded to three digits, so a fraction of "5"
            // means 500 ms, not 5; the other groups get width 0 and stay unchanged.
            int[] parts = Enumerable.Range(group, 4).Select(g => int.Parse(match.Groups[g].Value.PadRight(g == group + 3 ? 3 : 0, '0'), CultureInfo.InvariantCulture)).ToArray();
            // For example 01:02:03,4 gives ((1*60+2)*60+3)*1000+400 = 3723400.
            return ((parts[0] * 60 + parts[1]) * 60 + parts[2]) * 1000 + parts[3];
        }
    }
}
