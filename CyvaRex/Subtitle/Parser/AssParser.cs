/*
 * Parses Advanced SubStation Alpha and older SSA v4 text into SubtitleData. The whole stream is
 * read, line endings are normalized, and each line is handled according to the last [section]
 * header seen. In style and event sections, a Format line fixes the column order used to read
 * later Style, Dialogue and Comment lines. In [Fonts] and [Graphics], a filename or fontname line
 * opens an attachment, and the lines after it collect its uuencoded text until EndAttachment
 * decodes it. A malformed number, time or colour throws out of ParseStream.
 */
using CyvaRex.Subtitle;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace CyvaRex.Subtitle.Parser
{
    public class AssParser : ISubtitlesParser
    {
        /// <summary>
        /// Headers that end an attachment section, compared in lower case.
        /// </summary>
        private static readonly string[] Sections = { "[script info]", "[v4+ styles]", "[v4 styles]", "[events]", "[fonts]", "[graphics]" };

        public async Task<SubtitleData> ParseStream(Stream stream, System.Text.Encoding encoding)
        {
            string content;
            // With byte order mark detection on, a mark in the stream overrides the encoding
            // passed in.
            using (StreamReader reader = new StreamReader(stream, encoding, true))
            {
                content = await reader.ReadToEndAsync();
            }

            SubtitleData data = new SubtitleData { Format = SubtitleFormat.AdvancedSubStationAlpha };
            string section = string.Empty;
            string[] styleFormat = null;
            string[] eventFormat = null;
            SubtitleAttachment attachment = null;
            StringBuilder attachmentData = new StringBuilder();

            // Flushes the pending attachment, if there is one, into data. It runs on a new
            // filename line, on a section header and once after the last line, so the final
            // attachment is not lost.
            void EndAttachment()
            {
                if (attachment != null)
                {
                    attachment.Data = CyvaRex.Encoding.UUEncoding.Decode(attachmentData.ToString());
                    data.Attachments.Add(attachment);
                }
                attachment = null;
                attachmentData.Clear();
            }

            // \r\n is replaced before a lone \r, so Windows, Unix and old Mac line endings each
            // split into one entry per line.
            foreach (string rawLine in content.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                // Strips a byte order mark the reader left in the text, then the surrounding
                // whitespace.
                string line = rawLine.TrimStart('\uFEFF').Trim();
                // uuencoded attachment lines may begin with ';' or '[', so only known headers end them
                bool attachments = section == "[fonts]" || section == "[graphics]";
                // Section names are stored in lower case, so [Events] and [EVENTS] match the same
                // case label.
                if (line.StartsWith("[") && line.EndsWith("]") && (!attachments || Sections.Contains(line.ToLowerInvariant())))
                {
                    EndAttachment();
                    section = line.ToLowerInvariant();
                    continue;
                }
                // Blank lines are skipped everywhere, but ';' comment lines are skipped only
                // outside attachment sections.
                if (line.Length == 0 || (!attachments && line.StartsWith(";")))
                {
                    continue;
                }

                // A line with no colon, or one that starts with a colon, gets an empty key and the
                // whole line as its value. The section handlers then ignore it or treat it as
                // data.
                int colon = line.IndexOf(':');
                string key = colon > 0 ? line.Substring(0, colon).Trim() : string.Empty;
                string value = colon > 0 ? line.Substring(colon + 1).Trim() : line;

                switch (section)
                {
                    case "[script info]":
                        ReadProperty(data.Properties, key, value);
                        break;
                    case "[v4+ styles]":
                    case "[v4 styles]":
                        // Style and event lines that come before a Format line are dropped, since
                        // their columns are unknown.
                        if (key == "Format")
                            styleFormat = value.Split(',').Select(name => name.Trim()).ToArray();
                        else if (key == "Style" && styleFormat != null)
                            data.Styles.Add(ReadStyle(styleFormat, Split(value, styleFormat.Length)));
                        break;
                    case "[events]":
                        if (key == "Format")
                            eventFormat = value.Split(',').Select(name => name.Trim()).ToArray();
                        else if ((key == "Dialogue" || key == "Comment") && eventFormat != null)
                            data.Items.Add(ReadEvent(eventFormat, Split(value, eventFormat.Length), key == "Comment" ? EventType.Comment : EventType.Dialogue));
                        break;
                    case "[fonts]":
                    case "[graphics]":
                        // Keys are matched in lower case. Encoded characters run from 33 to 96 and
                        // include no lower-case letters, so a data line can never pass for these
                        // keys. Data lines are appended whole, using line rather than value,
                        // because encoded text may contain colons.
                        if (key == "filename" || key == "fontname")
                        {
                            EndAttachment();
                            attachment = new SubtitleAttachment
                            {
                                Filename = value,
                                Type = section == "[fonts]" ? AttachmentType.Font : AttachmentType.Graphic
                            };
                        }
                        else
                            attachmentData.Append(line);
                        break;
                }
            }
            EndAttachment();
            return data;
        }

        private static string[] Split(string value, int count)
        {
            // Limiting the split to the column count keeps any commas in the last column. With ten
            // columns, a Text of "Hi, you" stays one field.
            return value.Split(new[] { ',' }, count);
        }

        private static void ReadProperty(SubtitleProperties properties, string key, string value)
        {
            // Keys not listed here are ignored.
            switch (key)
            {
                case "Title": properties.Title = value; break;
                case "WrapStyle": properties.WrapStyle = int.Parse(value, CultureInfo.InvariantCulture); break;
                case "PlayResX": properties.PlayResX = int.Parse(value, CultureInfo.InvariantCulture); break;
                case "PlayResY": properties.PlayResY = int.Parse(value, CultureInfo.InvariantCulture); break;
                // "yes" in any letter case gives true, and anything else gives false.
                case "ScaledBorderAndShadow": properties.ScaledBorderAndShadow = value.ToLowerInvariant() == "yes"; break;
                case "YCbCr Matrix": properties.YCbCrMatrix = value; break;
                case "Original Script": properties.Script = value; break;
                case "Original Translation": properties.Translation = value; break;
                case "Original Editing": properties.Editing = value; break;
                case "Original Timing": properties.Timing = value; break;
                case "Synch Point": properties.SynchPoint = value; break;
                case "Script Updated By": properties.UpdatedBy = value; break;
                case "Update Details": properties.UpdateDetails = value; break;
            }
        }

        private static SubtitleStyle ReadStyle(string[] format, string[] values)
        {
            // ScaleX and ScaleY start at 100, so styles whose Format has no scale columns still
            // get full size.
            SubtitleStyle style = new SubtitleStyle { ScaleX = 100, ScaleY = 100 };
            for (int i = 0; i < format.Length && i < values.Length; i++)
            {
                string value = values[i].Trim();
                switch (format[i])
                {
                    case "Name": style.Name = value; break;
                    case "Fontname": style.Fontname = value; break;
                    case "Fontsize": style.Fontsize = Float(value); break;
                    case "PrimaryColour": style.PrimaryColour = Color(value); break;
                    case "SecondaryColour": style.SecondaryColour = Color(value); break;
                    // TertiaryColour is the v4 name for the same outline colour column.
                    case "OutlineColour": case "TertiaryColour": style.OutlineColour = Color(value); break;
                    case "BackColour": style.BackColour = Color(value); break;
                    // Flags are true for any non-zero number, so both -1 and 1 turn them on.
                    case "Bold": style.Bold = Float(value) != 0; break;
                    case "Italic": style.Italic = Float(value) != 0; break;
                    case "Underline": style.Underline = Float(value) != 0; break;
                    case "StrikeOut": style.Strikeout = Float(value) != 0; break;
                    case "ScaleX": style.ScaleX = Float(value); break;
                    case "ScaleY": style.ScaleY = Float(value); break;
                    case "Spacing": style.Spacing = Float(value); break;
                    case "Angle": style.Rotation = Float(value); break;
                    // Only border style 3 sets OpaqueBox; every other value leaves it false.
                    case "BorderStyle": style.OpaqueBox = value == "3"; break;
                    case "Outline": style.Outline = Float(value); break;
                    case "Shadow": style.Shadow = Float(value); break;
                    case "Alignment": style.Alignment = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "MarginL": style.MarginL = Float(value); break;
                    case "MarginR": style.MarginR = Float(value); break;
                    case "MarginV": style.MarginV = Float(value); break;
                    case "Encoding": style.Encoding = int.Parse(value, CultureInfo.InvariantCulture); break;
                }
            }
            return style;
        }

        private static SubtitleItem ReadEvent(string[] format, string[] values, EventType type)
        {
            SubtitleItem item = new SubtitleItem { EventType = type };
            for (int i = 0; i < format.Length && i < values.Length; i++)
            {
                // Text is kept untrimmed, so leading and trailing spaces in dialogue survive.
                string value = format[i] == "Text" ? values[i] : values[i].Trim();
                switch (format[i])
                {
                    case "Layer": item.Layer = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "Start": item.StartTime = Time(value); break;
                    case "End": item.EndTime = Time(value); break;
                    case "Style": item.StyleName = value; break;
                    case "Name": case "Actor": item.Name = value; break;
                    case "MarginL": item.MarginL = Float(value); break;
                    case "MarginR": item.MarginR = Float(value); break;
                    case "MarginV": item.MarginV = Float(value); break;
                    case "Effect": item.Effect = value; break;
                    case "Text": item.Text = value; break;
                }
            }
            return item;
        }

        private static float Float(string value)
        {
            // With the invariant culture, a dot is the decimal separator whatever the device
            // locale.
            return float.Parse(value, CultureInfo.InvariantCulture);
        }

        // h:mm:ss.cc
        private static int Time(string value)
        {
            // For example, "0:01:02.50" splits into 0, 1, 2 and 50, giving ((0*60+1)*60+2)*1000 +
            // 50*10 = 62500 milliseconds. The centisecond part is optional.
            int[] parts = value.Split(':', '.').Select(part => int.Parse(part, CultureInfo.InvariantCulture)).ToArray();
            return ((parts[0] * 60 + parts[1]) * 60 + parts[2]) * 1000 + (parts.Length > 3 ? parts[3] * 10 : 0);
        }

        // &HAABBGGRR (or &HBBGGRR), or a decimal number in SSA v4
        private static AssColor Color(string value)
        {
            // Strips the leading &H and any trailing &. The bytes pass to AssColor in the order
            // AA, RR, GG, BB, so &H00FF0000 gives 0, 0, 0 and 0xFF. A six-digit value leaves alpha
            // at 0.
            string hex = value.Trim('&').TrimStart('H', 'h').TrimEnd('&');
            uint color = value.StartsWith("&H", StringComparison.OrdinalIgnoreCase)
                ? uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : (uint)long.Parse(value, CultureInfo.InvariantCulture);
            return new AssColor((int)(color >> 24) & 0xFF, (int)color & 0xFF, (int)(color >> 8) & 0xFF, (int)(color >> 16) & 0xFF);
        }
    }
}
