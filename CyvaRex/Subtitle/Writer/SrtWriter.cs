/*
 * Writes the Dialogue items as an SRT file: for each item, a 1-based counter, a start --> end
 * timecode line, its text lines and then a blank line.
 */
using CyvaRex.Subtitle;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Linq;


namespace CyvaRex.Subtitle.Writer
{
    public class SrtWriter : ISubtitlesWriter
    {
        public async Task Write(SubtitleData data, string path)
        {
            await Task.Run(() =>
            {
                using (StreamWriter writer = new StreamWriter(path, false))
                {
                    // Numbers follow the position among dialogue items only, so skipped events
                    // leave no gaps in the numbering.
                    var validItems = data.Items.Where(item => item.EventType == EventType.Dialogue).ToArray();
                    for (int i = 0; i < validItems.Length; i++)
                    {
                        SubtitleItem subtitleItem = validItems[i];
                        writer.WriteLine((i + 1).ToString());
                        writer.WriteLine(GetTimecodeString(subtitleItem.StartTime) + " --> " + GetTimecodeString(subtitleItem.EndTime));
                        // Raw newlines are first turned into \N, so both kinds of break split the
                        // text into separate output lines.
                        string[] lines = subtitleItem.Text.Replace("\n", "\\N").Split(new string[]
                        {
                            "\\N"
                        }, StringSplitOptions.None);
                        for (int j = 0; j < lines.Length; j++)
                        {
                            writer.WriteLine(lines[j]);
                        }
                        writer.WriteLine("");
                    }
                }
            });
            await Task.Delay(500);
        }

        public static string GetTimecodeString(int ms)
        {
            // For example, 3723456 ms gives 1:02:03,456; days are not printed, so a time of 24
            // hours or more wraps around.
            TimeSpan timeSpan = new TimeSpan(0, 0, 0, 0, ms);
            return string.Format("{0:0}:{1:00}:{2:00},{3:000}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
        }
    }
}
