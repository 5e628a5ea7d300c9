// Stand-in for android.text over SkiaSharp: TextPaint, StaticLayout (lines broken and measured by SkiaSharp, then drawn), TextUtils.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using SkiaSharp;

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    public sealed partial class String : ICharSequence
    {
    }
}

namespace Android.Text
{
    public class TextPaint : Paint
    {
    }

    public enum BreakStrategy
    {
        Simple = 0,
        HighQuality = 1,
        Balanced = 2
    }

    public static class TextUtils
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);

        public static bool IsDigitsOnly(string str) => str.All(char.IsDigit);

        public sealed class TruncateAt : Java.Lang.Object
        {
        }
    }

    public abstract class Layout : Java.Lang.Object
    {
        public enum Alignment
        {
            AlignNormal = 0,
            AlignOpposite = 1,
            AlignCenter = 2
        }
    }

    public class StaticLayout : Layout
    {
        private readonly TextPaint paint;
        private readonly List<string> lines = new List<string>();
        private readonly float spacingAdd;
        private readonly float spacingMult;

        /// <summary>
        /// Alignment, includepad, ellipsize and ellipsizedWidth are ignored; Android's StaticLayout
        /// uses them to place, pad and truncate lines.
        /// </summary>
        public StaticLayout(Java.Lang.ICharSequence source, int bufstart, int bufend, TextPaint paint, int outerwidth, Alignment align, float spacingmult, float spacingadd, bool includepad, TextUtils.TruncateAt ellipsize, int ellipsizedWidth)
        {
            this.paint = paint;
            spacingMult = spacingmult;
            spacingAdd = spacingadd;
            string text = source.ToString().Substring(bufstart, bufend - bufstart);
            foreach (string paragraph in text.Split('\n'))
                Break(paragraph, outerwidth);
        }

        // Words that fit in the width go on one line
        private void Break(string paragraph, int width)
        {
            string line = "";
            // Lines break only at spaces, so a word wider than the width stays whole on its own
            // line, where Android breaks it within the word.
            foreach (string word in paragraph.Split(' '))
            {
                string longer = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && Measure(longer) > width)
                {
                    lines.Add(line);
                    line = word;
                }
                else line = longer;
            }
            lines.Add(line);
        }

        private float Measure(string text)
        {
            using (var font = paint.Font())
                return font.MeasureText(text, paint.Sk) + Math.Max(0, text.Length - 1) * paint.LetterSpacing * paint.TextSize;
        }

        private float LineHeight
        {
            get
            {
                var m = paint.GetFontMetrics();
                return (m.Descent - m.Ascent) * spacingMult;
            }
        }

        public int LineCount => lines.Count;

        public int Height => (int)Math.Ceiling(LineHeight * lines.Count + spacingAdd * (lines.Count - 1));

        public float GetLineWidth(int line) => Measure(lines[line]);

        public void Draw(Canvas canvas)
        {
            var metrics = paint.GetFontMetrics();
            using (var font = paint.Font())
            {
                // Lines are placed around x = 0 by the paint's TextAlign, so a centered line of
                // width 80 starts at -40, rather than inside the layout width by its alignment as
                // on Android.
                SKTextAlign align = paint.TextAlign == Paint.Align.Center ? SKTextAlign.Center : paint.TextAlign == Paint.Align.Right ? SKTextAlign.Right : SKTextAlign.Left;
                for (int i = 0; i < lines.Count; i++)
                {
                    float baseline = i * (LineHeight + spacingAdd) - metrics.Ascent;
                    float width = Measure(lines[i]);
                    float left = align == SKTextAlign.Center ? -width / 2 : align == SKTextAlign.Right ? -width : 0;
                    if (paint.LetterSpacing == 0)
                        canvas.Sk.DrawText(lines[i], left, baseline, SKTextAlign.Left, font, paint.Sk);
                    else
                    {
                        float x = left;
                        foreach (char c in lines[i])
                        {
                            canvas.Sk.DrawText(c.ToString(), x, baseline, SKTextAlign.Left, font, paint.Sk);
                            x += font.MeasureText(c.ToString(), paint.Sk) + paint.LetterSpacing * paint.TextSize;
                        }
                    }
                    if (paint.UnderlineText)
                        canvas.Sk.DrawRect(SKRect.Create(left, baseline + (font.Metrics.UnderlinePosition ?? metrics.Descent / 3), width, font.Metrics.UnderlineThickness ?? 1), paint.Sk);
                    if (paint.StrikeThruText)
                        canvas.Sk.DrawRect(SKRect.Create(left, baseline + (font.Metrics.StrikeoutPosition ?? metrics.Ascent / 3), width, font.Metrics.StrikeoutThickness ?? 1), paint.Sk);
                }
            }
        }

        public class Builder : Java.Lang.Object
        {
            private Java.Lang.ICharSequence source;
            private int start, end, width;
            private TextPaint paint;
            private float spacingAdd;
            private float spacingMult = 1;

            public static Builder Obtain(Java.Lang.ICharSequence source, int start, int end, TextPaint paint, int width) =>
                new Builder { source = source, start = start, end = end, paint = paint, width = width };

            /// <summary>
            /// These four setters keep nothing, unlike Android's builder.
            /// </summary>
            public Builder SetAlignment(Alignment alignment) => this;
            public Builder SetEllipsize(TextUtils.TruncateAt ellipsize) => this;
            public Builder SetBreakStrategy(BreakStrategy breakStrategy) => this;
            public Builder SetIncludePad(bool includePad) => this;

            public Builder SetLineSpacing(float spacingAdd, float spacingMult)
            {
                this.spacingAdd = spacingAdd;
                this.spacingMult = spacingMult;
                return this;
            }

            public StaticLayout Build() => new StaticLayout(source, start, end, paint, width, Alignment.AlignNormal, spacingMult, spacingAdd, false, null, 0);
        }
    }
}
