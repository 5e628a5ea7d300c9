/*
 * Converts attachment bytes to and from the text stored in ASS [Fonts] and [Graphics] sections.
 * AssParser calls Decode on the collected lines of each attachment.
 */
using System.Collections.Generic;
using System.Text;

namespace CyvaRex.Encoding
{
    // The uuencoding of ASS attachments: every 6 bits + 33, in lines of 80 characters
    public static class UUEncoding
    {
        private const int LineLength = 80;

        public static string Encode(byte[] data)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < data.Length; i += 3)
            {
                // A final short group of 1 or 2 bytes yields 2 or 3 characters instead of 4, so
                // count bytes give count + 1 characters. For example, a lone 0xFF gives the 6-bit
                // values 63 and 48, written as characters 96 and 81.
                int count = System.Math.Min(3, data.Length - i);
                int group = data[i] << 16 | (count > 1 ? data[i + 1] << 8 : 0) | (count > 2 ? data[i + 2] : 0);
                for (int j = 0; j <= count; j++)
                {
                    text.Append((char)(((group >> (18 - 6 * j)) & 0x3F) + 33));
                }
            }

            StringBuilder lines = new StringBuilder();
            for (int i = 0; i < text.Length; i += LineLength)
            {
                if (i > 0) lines.Append('\n');
                lines.Append(text.ToString(i, System.Math.Min(LineLength, text.Length - i)));
            }
            return lines.ToString();
        }

        public static byte[] Decode(string text)
        {
            List<byte> data = new List<byte>();
            // Line breaks are dropped first, so groups may run across lines. A trailing group of n
            // characters yields n - 1 bytes, which undoes Encode: characters 96 and 81 give 63 and
            // 48, rebuild 0xFF0000 and produce the single byte 0xFF.
            string chars = text.Replace("\r", "").Replace("\n", "");
            for (int i = 0; i < chars.Length; i += 4)
            {
                int count = System.Math.Min(4, chars.Length - i);
                int group = 0;
                for (int j = 0; j < 4; j++)
                {
                    group = group << 6 | (j < count ? (chars[i + j] - 33) & 0x3F : 0);
                }
                for (int j = 0; j < count - 1; j++)
                {
                    data.Add((byte)(group >> (16 - 8 * j)));
                }
            }
            return data.ToArray();
        }
    }
}
