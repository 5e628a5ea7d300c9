/*
 * Walks a piece of a larger text with a moving Pos, and GlobalPos maps that position back into
 * GlobalText. Divide takes offsets relative to Text and makes a new reader for the slice, at Pos
 * 0, that carries the slice's global offset.
 */
using System;

namespace CyvaRex.Subtitle.Tags
{
    public class MyIO
    {
        private readonly int globalPos;

        public MyIO(string text, int globalPos, string globalText)
        {
            Text = text;
            this.globalPos = globalPos;
            GlobalText = globalText ?? text;
        }

        public string Text { get; }
        public string GlobalText { get; }
        public int Pos { get; private set; }
        /// <summary>
        /// After Divide(4, 9) on a reader at offset 0, the child's GlobalPos is 4, and 6 once two
        /// characters are read.
        /// </summary>
        public int GlobalPos => globalPos + Pos;
        public bool Eof => Pos >= Text.Length;

        public string Peek(int n)
        {
            return Text.Substring(Pos, Math.Min(n, Text.Length - Pos));
        }

        public string Read(int n)
        {
            // At the end Read gives null, while Peek there gives an empty string.
            if (Eof)
                return null;
            string s = Peek(n);
            Pos += s.Length;
            return s;
        }

        public void Skip(int n)
        {
            Pos = Math.Min(Text.Length, Pos + n);
        }

        public MyIO Divide(int start, int end)
        {
            return new MyIO(Text.Substring(start, end - start), globalPos + start, GlobalText);
        }
    }
}
