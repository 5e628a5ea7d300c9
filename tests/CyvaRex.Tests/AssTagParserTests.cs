/*
 * Checks that AssTagParser.Parse splits a subtitle line into a flat list in source order. Each {}
 * block gets an opening and an ending item, each tag gets one item, and comments and text get
 * items of their own, each carrying its source text and offset in Meta. It also covers tags nested
 * in \t, drawing paths after \p1, merged comments, malformed lines that must throw, and DrawParser
 * on its own.
 */
using System;
using System.Linq;
using CyvaRex.Subtitle.Tags;
using Xunit;

namespace CyvaRex.Tests
{
    public class AssTagParserTests
    {
        [Fact]
        public void ParsesALineWithTagsAndText()
        {
            // Indexes for this line: 0 is the opening, 1 to 5 the five tags, 6 the ending, 7 the
            // text and 8 to 10 the {\p1} block. The path text after that block is not an item of
            // its own but the draw tag's Path, so the last block's opening, \p0 and \iclip land at
            // 11, 12 and 13.
            string line = @"{\pos(10,20)\c&H0000FF&\t(0,500,\fs30)\fad(100,200)\clip(1,2,3,4)}Hello\Nworld{\p1}m 0 0 l 10 0{\p0\iclip(m 0 0 l 5 5) note\b1}end";
            var items = AssTagParser.Parse(line);

            Assert.IsType<AssTagListOpening>(items[0]);
            var pos = Assert.IsType<AssTagPosition>(items[1]);
            Assert.Equal((10f, 20f), pos.Position);
            Assert.Equal(@"\pos(10,20)", pos.Meta.Text);
            // Start is an offset into the line: the '{' sits at 0, so the first tag starts at 1.
            Assert.Equal(1, pos.Meta.Start);
            var color = Assert.IsType<AssTagColor>(items[2]);
            // ASS colours are written &HBBGGRR&, so 0000FF gives red 255. A bare \c has Target 1,
            // and Short is true for this form.
            Assert.Equal((255, 0, 0, 1, true), (color.Red, color.Green, color.Blue, color.Target, color.Short));
            var anim = Assert.IsType<AssTagAnimation>(items[3]);
            Assert.Equal((0f, 500f), (anim.StartTime, anim.EndTime));
            // Tags inside \t(...) are parsed into anim.Tags with their own Meta, not into the
            // top-level list.
            Assert.Equal(30, Assert.IsType<AssTagFontSize>(Assert.Single(anim.Tags)).Size);
            Assert.Equal(@"\fs30", anim.Tags[0].Meta.Text);
            var fade = Assert.IsType<AssTagFade>(items[4]);
            Assert.Equal((100f, 200f), (fade.StartTime, fade.EndTime));
            var clip = Assert.IsType<AssTagClipRectangle>(items[5]);
            // Four numbers select the rectangle form, and Inverse is false because this is \clip,
            // not \iclip.
            Assert.Equal((1f, 2f, 3f, 4f, false), (clip.X1, clip.Y1, clip.X2, clip.Y2, clip.Inverse));
            Assert.IsType<AssTagListEnding>(items[6]);
            var text = Assert.IsType<AssText>(items[7]);
            Assert.Equal(@"Hello\Nworld", text.Text);
            Assert.Equal(line.IndexOf("Hello"), text.Meta.Start);

            var draw = Assert.IsType<AssTagDraw>(items[9]);
            Assert.Equal(1, draw.Scale);
            Assert.Collection(draw.Path, c => Assert.IsType<AssDrawCmdMove>(c), c => Assert.IsType<AssDrawCmdLine>(c));
            Assert.IsType<AssTagListEnding>(items[10]);

            var vector = Assert.IsType<AssTagClipVector>(items[13]);
            Assert.True(vector.Inverse);
            Assert.Equal(2, vector.Path.Count);
            var comment = Assert.IsType<AssTagComment>(items[14]);
            // Text in a block that is not a tag becomes a comment, and its leading space is kept.
            Assert.Equal(" note", comment.Text);
            Assert.True(Assert.IsType<AssTagBold>(items[15]).Enabled);
            Assert.Equal("end", Assert.IsType<AssText>(items.Last()).Text);
            // legacy \a: 5 to 7 are the top row, 9 to 11 the middle
            Assert.Equal(new[] { 8, 5 }, AssTagParser.Parse(@"{\a6\a10}a").OfType<AssTagAlignment>().Select(a => a.Alignment));
            // \i, \u, \s and \frz with no argument are resets, not errors
            Assert.Equal(new[] { typeof(AssTagItalic), typeof(AssTagUnderline), typeof(AssTagStrikeout), typeof(AssTagZRotation) },
                AssTagParser.Parse(@"{\i\u\s\frz}a").OfType<AssTag>().Select(t => t.GetType()));
            // decimals read the same where the phone's locale writes a decimal comma
            Device.InLocale("de-DE", () =>
            {
                var decimals = AssTagParser.Parse(@"{\bord1.5\pos(10.5,2)}a");
                Assert.Equal(1.5f, Assert.IsType<AssTagBorder>(decimals[1]).Size);
                Assert.Equal((10.5f, 2f), Assert.IsType<AssTagPosition>(decimals[2]).Position);
            });
        }

        [Fact]
        public void MergesAdjacentCommentsInABlock()
        {
            // abc\Ndef stays one comment rather than being split at the \N. Worked span: '{' is at
            // 0, the eight characters run from 1 to 8, and End is 9, one past the last.
            var items = AssTagParser.Parse(@"{abc\Ndef}x");
            var comment = Assert.IsType<AssTagComment>(items[1]);
            Assert.Equal(@"abc\Ndef", comment.Text);
            Assert.Equal((1, 9), (comment.Meta.Start, comment.Meta.End));
        }

        /// <summary>
        /// One case per failure: too few \pos arguments, a negative border, non-hex colour digits,
        /// \an outside 1 to 9, an unknown tag, a '}' with no block open, a block opened inside
        /// another, and a block never closed.
        /// </summary>
        [Theory]
        [InlineData(@"{\pos(1)}a")]
        [InlineData(@"{\bord-1}a")]
        [InlineData(@"{\c&HZZ0000&}a")]
        [InlineData(@"{\an12}a")]
        [InlineData(@"{\zzz}a")]
        [InlineData(@"a}b")]
        [InlineData(@"{\b1{\i1}a")]
        [InlineData(@"{\b1")]
        public void MalformedLinesThrow(string line)
        {
            Assert.ThrowsAny<Exception>(() => AssTagParser.Parse(line));
        }

        [Fact]
        public void ParsesEveryDrawingCommand()
        {
            // m sets Close and n does not. l takes points in pairs (two here), b exactly three, s
            // four here, p one and c none.
            var path = DrawParser.ParseDrawCommands("m 0 0 n 1 1 l 2 2 3 3 b 1 1 2 2 3 3 s 1 1 2 2 3 3 4 4 p 5 5 c");
            var move = Assert.IsType<AssDrawCmdMove>(path[0]);
            Assert.True(move.Close);
            Assert.False(Assert.IsType<AssDrawCmdMove>(path[1]).Close);
            Assert.Equal(2, Assert.IsType<AssDrawCmdLine>(path[2]).Points.Count);
            var bezier = Assert.IsType<AssDrawCmdBezier>(path[3]);
            Assert.Equal(3f, bezier.Points.Item3.X);
            Assert.Equal(4, Assert.IsType<AssDrawCmdSpline>(path[4]).Points.Count);
            Assert.Single(Assert.IsType<AssDrawCmdExtendSpline>(path[5]).Points);
            Assert.IsType<AssDrawCmdCloseSpline>(path[6]);
            Assert.Equal("l 2 2 3 3", path[2].Meta.Text);

            // Too few points for b or l, and an unknown command letter, must fail.
            Assert.ThrowsAny<Exception>(() => DrawParser.ParseDrawCommands("b 1 1 2 2"));
            Assert.ThrowsAny<Exception>(() => DrawParser.ParseDrawCommands("l 1"));
            Assert.ThrowsAny<Exception>(() => DrawParser.ParseDrawCommands("x 1 1"));
        }
    }
}
