/*
 * Parses a WebVTT text into dialogue items after checking that its first line starts with the
 * WEBVTT header. The rest is cut into blocks separated by blank lines, and NOTE, STYLE and REGION
 * blocks are dropped. A block becomes a cue only if its timing line is its first or second line.
 * The lines after the timing become the text, joined with \N.
 */
using CyvaRex.Subtitle;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CyvaRex.Subtitle.Parser
{
    public class VttParser : ISubtitlesParser
    {
        /// <summary>
        /// Unlike the SRT pattern, the fraction must follow a dot and hours are optional; cue
        /// settings after the end time fall outside the match.
        /// </summary>
        private static readonly Regex TimeLine = new Regex(@"^\s*((?:\d+:)?\d{1,2}:\d{1,2}\.\d{1,3})\s*-->\s*((?:\d+:)?\d{1,2}:\d{1,2}\.\d{1,3})");

        public async Task<SubtitleData> ParseStream(Stream stream, System.Text.Encoding encoding)
        {
            string content;
            using (StreamReader reader = new StreamReader(stream, encoding, true))
            {
                content = await reader.ReadToEndAsync();
            }

            string[] lines = content.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            // A byte order mark left at the start of the text is trimmed before the header test,
            // which otherwise throws.
            if (lines.Length == 0 || !lines[0].TrimStart('\uFEFF').StartsWith("WEBVTT"))
            {
                throw new Exception("Invalid WebVTT file: the WEBVTT header is missing");
            }

            SubtitleData data = new SubtitleData { Format = SubtitleFormat.WebVideoTextTracks };
            int i = 1;
            while (i < lines.Length)
            {
                // A block: the lines up to the next blank line
                List<string> block = new List<string>();
                while (i < lines.Length && lines[i].Trim().Length == 0) i++;
                while (i < lines.Length && lines[i].Trim().Length > 0) block.Add(lines[i++]);
                if (block.Count == 0 || block[0].StartsWith("NOTE") || block[0].StartsWith("STYLE") || block[0].StartsWith("REGION"))
                {
                    continue;
                }

                int timeIndex = block.FindIndex(line => TimeLine.IsMatch(line));
                // Index 1 allows one identifier line before the timing; a block whose timing comes
                // later, or that has none, is dropped.
                if (timeIndex < 0 || timeIndex > 1)
                {
                    continue;
                }

                Match match = TimeLine.Match(block[timeIndex]);
                data.Items.Add(new SubtitleItem
                {
                    StartTime = GetTime(match.Groups[1].Value),
                    EndTime = GetTime(match.Groups[2].Value),
                    Text = string.Join("\\N", block.GetRange(timeIndex + 1, block.Count - timeIndex - 1)),
                    EventType = EventType.Dialogue
                });
            }
            return data;
        }

        private static int GetTime(string time)
        {
            string[] parts = time.Split(':');
            int hours = parts.Length == 3 ? int.Parse(parts[0], CultureInfo.InvariantCulture) : 0;
            int minutes = int.Parse(parts[parts.Length - 2], CultureInfo.InvariantCulture);
            // The seconds part keeps its fraction, so "01:02.5" gives hours 0, minutes 1, seconds
            // 2.5 and 60000 + 2500 = 62500 ms.
            double seconds = double.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture);
            return (hours * 60 + minutes) * 60000 + (int)Math.Round(seconds * 1000);
        }
    }
}
