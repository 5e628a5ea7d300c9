/*
 * Parses one line of ASS subtitle markup into a flat list of items. Text between braces becomes
 * text items, or the path of a pending drawing tag. Each {...} block becomes an opening marker,
 * its tags and a closing marker. Parse runs ParseAss on a worker task with a 100 ms limit.
 * ParseAss hands each block's inner range to ParseAssTags, which separates plain runs and
 * line-break escapes from tags and calls ParseAssTag for each tag. ParseAssTag picks a per-shape
 * argument reader. All readers share one ParseContext, whose reader is swapped while a block or \t
 * body is parsed. A malformed argument throws and ends the parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace CyvaRex.Subtitle.Tags
{
    /// <summary>
    /// Holds no state between calls apart from the static readonly tag table; everything mutable
    /// lives in the ParseContext built by each Parse call.
    /// </summary>
    public static class AssTagParser
    {
        /// <summary>
        /// Reads a bare argument up to the next backslash, parenthesis or end of input, so in
        /// \fs20\b1 it returns "20" for \fs and leaves the reader on the next backslash. A leading
        /// "(" is rejected because it means a parenthesised list was given. Returns null rather
        /// than an empty string when nothing was read, and \fn and \r store that null as-is.
        /// </summary>
        static string SingleArg(ParseContext ctx, string tag)
        {
            string s = "";
            if(ctx.IO.Peek(1) == "(")
                throw new BadAssTagArgumentException();
            while(!ctx.IO.Eof && ("\\()".IndexOf(ctx.IO.Peek(1)) < 0))
            {
                s += ctx.IO.Read(1);
            }
            if(String.IsNullOrEmpty(s))
                return null;
            return s;
        }

        /// <summary>
        /// Reads a parenthesised, comma-separated list and pairs each argument with the global
        /// position where it starts, which AnimationArgs uses to parse a \t body in place. Commas
        /// and parentheses inside nested parentheses stay in the current argument, so (1,(2,3))
        /// gives "1" and "(2,3)".
        /// </summary>
        static List<(string, int)> ComplexArg(ParseContext ctx, string tag, int[] validCounts)
        {
            if(ctx.IO.Read(1) != "(")
                throw new BadAssTagArgumentException();
            // Starts at one for the opening parenthesis already consumed.
            int depth = 1;
            List<(string, int)> args = new List<(string, int)>();
            string s = "";
            // Start of the current argument, taken just after the opening parenthesis and reset
            // after each top-level comma.
            int globalPos = ctx.IO.GlobalPos;
            while(depth > 0)
            {
                string tmp = ctx.IO.Read(1);
                if(tmp == "(") {
                    depth++;
                    s += tmp;
                }
                else if(tmp == ")")
                {
                    depth--;
                    if(depth > 0) 
                    {
                        s += tmp;
                        continue;
                    }
                    // Only the parenthesis that brings depth back to zero closes the list; the
                    // reader is left just past it.
                    args.Add((s, globalPos));
                    break;
                }
                else if(tmp == ",")
                {
                    // A comma splits arguments only at the outer level.
                    if(depth > 1) s += tmp;
                    else
                    {
                        args.Add((s, globalPos));
                        s = "";
                        globalPos = ctx.IO.GlobalPos;
                    }
                }
                else if(tmp != null && "{}".IndexOf(tmp) >= 0) throw new UnexpectedCurlyBraceException();
                else if(tmp == null) 
                {
                    args.Add((s, globalPos));
                    break;
                }
                else s += tmp;
            }
            // The last argument is always added, so "()" counts as one empty argument, not zero.
            if(!validCounts.Contains(args.Count)) 
                throw new BadAssTagArgumentException();
                
            return args;
        }

        /// <summary>
        /// A missing argument gives an empty list, so callers using FirstOrDefault get false for a
        /// bare \i; only "0" and "1" are accepted.
        /// </summary>
        static List<bool> BoolArg(ParseContext ctx, string tag)
        {
            string s = SingleArg(ctx, tag);
            if(String.IsNullOrEmpty(s))
                return new List<bool>();
            if(s == "0") 
                return new List<bool>() { false };
            if(s == "1") 
                return new List<bool>() { true };
            throw new BadAssTagArgumentException();
        }

        /// <summary>
        /// Parses through Single and floors, so "2.7" gives 2 and "-1.5" gives -2; an empty
        /// argument gives an empty list and anything unparsable throws.
        /// </summary>
        static List<int> IntArg(ParseContext ctx, string tag)
        {
            string b = SingleArg(ctx, tag);
            if(String.IsNullOrEmpty(b))
                return new List<int>();
            else if(Single.TryParse(b, CultureInfo.InvariantCulture, out Single n))
                return new List<int>() { (int) Math.Floor(n) };
            else
                throw new BadAssTagArgumentException();
        }

        /// <summary>
        /// Unlike IntArg, a missing argument is an error here, so callers index [0] directly; zero
        /// passes and only negatives are rejected.
        /// </summary>
        static List<int> PositiveIntArg(ParseContext ctx, string tag)
        {
            var i = IntArg(ctx, tag);
            if(i == null || i.Count <= 0 || i[0] < 0)
                throw new BadAssTagArgumentException();
            return i;
        }

        /// <summary>
        /// Same contract as IntArg without flooring; the invariant culture makes "1.5" parse
        /// whatever the thread culture is.
        /// </summary>
        static List<Single> FloatArg(ParseContext ctx, string tag)
        {
            string b = SingleArg(ctx, tag);
            if(String.IsNullOrEmpty(b))
                return new List<Single>();
            else if(Single.TryParse(b, CultureInfo.InvariantCulture, out Single n))
                return new List<Single>() { n };
            else
                throw new BadAssTagArgumentException();
        }

        /// <summary>
        /// A missing or negative value throws, so callers index [0] directly.
        /// </summary>
        static List<Single> PositiveFloatArg(ParseContext ctx, string tag)
        {
            var i = FloatArg(ctx, tag);
            if(i == null || i.Count <= 0 || i[0] < 0) 
                throw new BadAssTagArgumentException();
            return i;
        }

        /// <summary>
        /// Exactly two values, as in \pos(320,240) giving (320, 240); parse errors come straight
        /// from Single.Parse.
        /// </summary>
        static (Single, Single) PosArgs(ParseContext ctx, string tag)
        {
            var i = ComplexArg(ctx, tag, new int[] { 2 });
            return (Single.Parse(i[0].Item1, CultureInfo.InvariantCulture), Single.Parse(i[1].Item1, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Two non-negative values for \fad(in,out). The catch-all turns both parse errors and the
        /// negative check into BadAssTagArgumentException.
        /// </summary>
        static (Single, Single) FadeSimpleArgs(ParseContext ctx, string tag)
        {
            var i = ComplexArg(ctx, tag, new int[] { 2 });
            try 
            {
                Single[] ff = i.Select(tuple => Single.Parse(tuple.Item1, CultureInfo.InvariantCulture)).ToArray();
                if(ff.Any(f => f < 0)) 
                    throw new BadAssTagArgumentException();
                return (ff[0], ff[1]);
            } 
            catch 
            {
                throw new BadAssTagArgumentException();
            }
        }

        /// <summary>
        /// Seven values: three integer alphas, then four non-negative times, e.g.
        /// \fade(255,0,255,0,500,1500,2000) gives alphas 255, 0, 255 and times 0, 500, 1500, 2000.
        /// Every failure is rethrown as BadAssTagArgumentException.
        /// </summary>
        static (int, int, int, Single, Single, Single, Single) FadeComplexArgs(ParseContext ctx, string tag)
        {
            var i = ComplexArg(ctx, tag, new int[] { 7 });
            try
            {
                int[] ii = i.GetRange(0, 3).Select(tuple => int.Parse(tuple.Item1)).ToArray();
                if(ii.Any(l => l < 0)) 
                    throw new BadAssTagArgumentException();
                Single[] ff = i.GetRange(3, 4).Select(tuple => Single.Parse(tuple.Item1, CultureInfo.InvariantCulture)).ToArray();
                if(ff.Any(f => f < 0)) 
                    throw new BadAssTagArgumentException();
                return (ii[0], ii[1], ii[2], ff[0], ff[1], ff[2], ff[3]);
            } 
            catch 
            {
                throw new BadAssTagArgumentException();
            }
        }

        /// <summary>
        /// Weight 0 means disabled and any other value enabled, so \b0 gives (false, 0) and \b700
        /// gives (true, 700). A bare \b throws because PositiveIntArg requires a value.
        /// </summary>
        static (bool, Single) BoldArg(ParseContext ctx, string tag)
        {
            var weight = PositiveIntArg(ctx, tag)[0];
            return (weight != 0, weight);
        }

        /// <summary>
        /// \a uses the legacy numbering and is remapped onto the 1–9 layout of \an: 1–3 stay, 5–7
        /// become 7–9 and 9–11 become 4–6, so \a6 gives 8 and \a10 gives 5. Other legacy values and
        /// \an values outside 1–9 throw. The flag records which spelling was written.
        /// </summary>
        static (int, bool) AlignmentArg(ParseContext ctx, string tag)
        {
            var alignment = PositiveIntArg(ctx, tag);
            bool legacy = tag == @"\a";
            if(alignment == null || alignment.Count == 0) return (0, legacy);
            int a = alignment[0];
            if(legacy) 
            {
                switch(a) 
                {
                    case 1: case 2: case 3:
                        break;

                    case 5: case 6: case 7:
                        a += 2;
                        break;

                    case 9: case 10: case 11:
                        a -= 5;
                        break;

                    default:
                        throw new BadAssTagArgumentException();
                }
            }
            else if(a < 1 || a > 9) throw new BadAssTagArgumentException();
            return (a, legacy);
        }

        /// <summary>
        /// Reads a colour written as &amp;H, three hex pairs and one closing character, e.g.
        /// &amp;H0000FF&amp;. The pairs are stored in blue, green, red order, so that example gives
        /// red 255, green 0, blue 0. \c targets colour 1 like \1c but is flagged short. An empty
        /// argument gives black for the target instead of an error.
        /// </summary>
        static (int, int, int, int, bool) ColorArg(ParseContext ctx, string tag)
        {
            int globalPos = ctx.IO.GlobalPos;
            MyIO myio = new MyIO(SingleArg(ctx, tag) ?? "", globalPos, ctx.IO.GlobalText);
            bool isShort = tag == @"\c";
            int target;
            switch(tag) 
            {
                default:
                    throw new BadAssTagArgumentException();
                case @"\1c":
                    target = 1;
                    break;
                case @"\2c":
                    target = 2;
                    break;
                case @"\3c":
                    target = 3;
                    break;
                case @"\4c":
                    target = 4;
                    break;
                case @"\c":
                    target = 1;
                    break;
            }
            if(myio.Eof) 
                return (0, 0, 0, target, isShort);
            if (myio.Read(1) != "&")
                throw new BadAssTagArgumentException();
            if (myio.Read(1) != "H")
                throw new BadAssTagArgumentException();
            int[] components = new int[3];
            for (int i = 0; i < 3; i++)
            {
                try 
                {
                    components[i] = Convert.ToInt32(myio.Read(2), 16);
                }
                catch 
                {
                    throw new BadAssTagArgumentException();
                }
            }
            // Steps over one closing character and then requires the argument to end, so nothing
            // beyond that character may follow the third pair.
            myio.Skip(1);
            if (!myio.Eof)
                throw new BadAssTagArgumentException();
            return (components[2], components[1], components[0], target, isShort);
        }

        /// <summary>
        /// \alpha gives target 0 and the numbered forms give targets 1–4. A value is one hex pair
        /// between &amp;H and a closing character, so &amp;H80&amp; gives 128. An argument that
        /// does not start with &amp; yields 0 without an error.
        /// </summary>
        static (int, int) AlphaArg(ParseContext ctx, string tag)
        {
            int globalPos = ctx.IO.GlobalPos;
            MyIO myio = new MyIO(SingleArg(ctx, tag) ?? "", globalPos, ctx.IO.GlobalText);
            int target;
            switch(tag) 
            {
                default:
                    throw new BadAssTagArgumentException();
                case @"\1a":
                    target = 1;
                    break;
                case @"\2a":
                    target = 2;
                    break;
                case @"\3a":
                    target = 3;
                    break;
                case @"\4a":
                    target = 4;
                    break;
                case @"\alpha":
                    target = 0;
                    break;
            }
            if (myio.Peek(1) != "&") return (0, target);
            myio.Skip(1);
            if (myio.Read(1) != "H")
                throw new BadAssTagArgumentException();
            int value;
            try 
            {
                value = Convert.ToInt32(myio.Read(2), 16);
            }
            catch 
            {
                throw new BadAssTagArgumentException();
            }
            myio.Skip(1);
            if (!myio.Eof)
                throw new BadAssTagArgumentException();
            return (value, target);
        }

        /// <summary>
        /// Maps \k, \K, \kf and \ko to types 1–4 and multiplies the non-negative duration by ten,
        /// so \k25 gives 250. A missing duration throws.
        /// </summary>
        static (Single, int) KaraokeArg(ParseContext ctx, string tag)
        {
            int type;
            switch(tag)
            {
                default:
                    throw new BadAssTagArgumentException();
                case @"\k":
                    type = 1;
                    break;
                case @"\K":
                    type = 2;
                    break;
                case @"\kf":
                    type = 3;
                    break;
                case @"\ko":
                    type = 4;
                    break;
            }
            var arg = PositiveFloatArg(ctx, tag);
            if(arg == null || arg.Count == 0) throw new BadAssTagArgumentException();
            return (arg[0]*10, type);
        }

        /// <summary>
        /// Accepts only 0 to 3; a missing value already throws inside PositiveIntArg.
        /// </summary>
        static List<int> WrapStyleArg(ParseContext ctx, string tag)
        {
            var style = PositiveIntArg(ctx, tag);
            if(style == null || style.Count == 0)
                throw new BadAssTagArgumentException();
            int s = style[0];
            if(s < 0 || s > 3)
                throw new BadAssTagArgumentException();
            return style;
        }

        /// <summary>
        /// Four values give start and end points. Six values add a start and end time, which must
        /// be non-negative, e.g. \move(0,0,100,50,200,800); coordinates may be negative.
        /// </summary>
        static float[] MoveArgs(ParseContext ctx, string tag)
        {
            var args = ComplexArg(ctx, tag, new int[] { 4, 6 });
            float[] nums;
            try 
            {
                nums = args.Select(tuple => Single.Parse(tuple.Item1, CultureInfo.InvariantCulture)).ToArray();
            }
            catch 
            {
                throw new BadAssTagArgumentException();
            }
            if(nums.Length == 6)
            {
                if(nums[4] < 0 || nums[5] < 0) 
                    throw new BadAssTagArgumentException();
            }
            return nums;
        }

        /// <summary>
        /// The last argument of \t is always the nested tag text. The count decides the rest: one
        /// is tags only, two is acceleration then tags, three is start, end, tags, and four is
        /// start, end, acceleration, tags. For \t(0,500,\fs40) the result is the \fs40 tag with
        /// start 0, end 500 and acceleration 0; omitted values come back as 0.
        /// </summary>
        static (List<AssTag>, float, float, float) AnimationArgs(ParseContext ctx, string tag)
        {
            var args = ComplexArg(ctx, tag, new int[] { 1, 2, 3, 4 });
            // Declared as object so a slot can be null for absent and later hold the parsed
            // Single; the is-patterns in the return pick out the parsed values.
            object acceleration, startTime, endTime; string s; int globalPos;
            if(args.Count == 1)
            {
                acceleration = null;
                startTime = null;
                endTime = null;
                s = args[0].Item1;
                globalPos = args[0].Item2;
            }
            else if(args.Count == 2)
            {
                acceleration = args[0].Item1;
                startTime = null;
                endTime = null;
                s = args[1].Item1;
                globalPos = args[1].Item2;
            }
            else if(args.Count == 3)
            {
                acceleration = null;
                startTime = args[0].Item1;
                endTime = args[1].Item1;
                s = args[2].Item1;
                globalPos = args[2].Item2;
            }
            else
            {
                acceleration = args[2].Item1;
                startTime = args[0].Item1;
                endTime = args[1].Item1;
                s = args[3].Item1;
                globalPos = args[3].Item2;
            }
            if(acceleration != null) 
            {
                if(!Single.TryParse((string) acceleration, CultureInfo.InvariantCulture, out Single fAcceleration) || fAcceleration < 0)
                    throw new BadAssTagArgumentException();
                acceleration = fAcceleration;
            }
            // Times are parsed only as a pair; counts one and two leave both null.
            if(startTime != null && endTime != null)
            {
                bool success1 = Single.TryParse((string) startTime, CultureInfo.InvariantCulture, out Single fStartTime);
                bool success2 = Single.TryParse((string) endTime, CultureInfo.InvariantCulture, out Single fEndTime);
                if(!success1 || !success2 || fStartTime < 0 || fEndTime < 0)
                    throw new BadAssTagArgumentException();
                startTime = fStartTime;
                endTime = fEndTime;
            }

            // The body is parsed by swapping the shared reader for one over the body text,
            // starting at the body's global position. ToList forces the lazy ParseAssTags to
            // finish before the outer reader is restored; enumerating after the restore would read
            // from the outer reader instead. A \p inside the body can still set ctx.DrawingTag.
            var saveIO = ctx.IO;
            ctx.IO = new MyIO(s, globalPos, ctx.IO.GlobalText);
            var tags = ParseAssTags(ctx).ToList();
            ctx.IO = saveIO;

            return (tags, (startTime is Single f) ? f : 0, (endTime is Single d) ? d : 0, (acceleration is Single g) ? g : 0);
        }

        /// <summary>
        /// \frz and \fr both produce a Z rotation, and Short records that the \fr spelling was
        /// used; a missing angle gives 0.
        /// </summary>
        static AssTagZRotation AssTagZArg(ParseContext ctx, string tag)
        {
            return new AssTagZRotation() { Angle = FloatArg(ctx, tag).FirstOrDefault(), Short = false };
        }

        static AssTagZRotation AssTagZArgAlt(ParseContext ctx, string tag)
        {
            return new AssTagZRotation() { Angle = FloatArg(ctx, tag).FirstOrDefault(), Short = true };
        }
        
        /// <summary>
        /// Names are matched by prefix in this order and the first match wins. Each name that is a
        /// prefix of another (\s, \b, \fs, \fr, \fad, \k, \a, \p) therefore comes after the longer
        /// ones; with \b above \bord, \bord2 would fail as \b with argument "ord2". Matching is
        /// case-sensitive, which keeps \k and \K apart.
        /// </summary>
        static readonly string[] parsingTags = new string[]
        {
            @"\bord",
            @"\xbord",
            @"\ybord",

            @"\shad",
            @"\xshad",
            @"\yshad",

            @"\fsp",

            @"\fax",
            @"\fay",

            @"\pos",
            @"\org",
            @"\move",
            @"\fade",
            @"\fad",
            @"\frx",
            @"\fry",
            @"\frz",
            @"\fr",

            @"\fn",
            @"\fscx",
            @"\fscy",
            @"\fs",
            @"\fe",

            @"\blur",
            @"\be",
            @"\i",
            @"\u",
            @"\s",
            @"\b",

            @"\kf",
            @"\ko",
            @"\k",
            @"\K",

            @"\q",
            @"\r",

            @"\alpha",
            @"\1a",
            @"\2a",
            @"\3a",
            @"\4a",
            @"\1c",
            @"\2c",
            @"\3c",
            @"\4c",
            @"\c",

            @"\an",
            @"\a",

            @"\pbo",
            @"\p",
            @"\t"
        };

        /// <summary>
        /// Thrown for malformed or out-of-range arguments and for unknown tag names; being private,
        /// callers can catch it only as Exception.
        /// </summary>
        private class BadAssTagArgumentException : Exception { 
            public BadAssTagArgumentException() {}
        }

        /// <summary>
        /// Thrown for a brace inside an argument list, a nested opening brace in a block, or a
        /// closing brace outside a block.
        /// </summary>
        private class UnexpectedCurlyBraceException : Exception 
        {
            public UnexpectedCurlyBraceException() {}
        }

        /// <summary>
        /// Mutable state for one parse, shared by every reader. IO is swapped for sub-readers while
        /// a block or \t body is parsed. DrawingTag holds the last positive-scale \p tag until the
        /// next text run supplies its path.
        /// </summary>
        private class ParseContext
        {
            public MyIO IO { get; set; }
            public AssTagDraw DrawingTag { get; set; }
        }

        /// <summary>
        /// Expects the reader on a backslash; it consumes one tag with its arguments and returns
        /// it. \clip and \iclip are checked before the table because \c and \i would otherwise
        /// match their prefixes.
        /// </summary>
        static AssTag ParseAssTag(ParseContext ctx)
        {
            int globalPos = ctx.IO.GlobalPos;
            foreach(string t in new string[] { @"\clip", @"\iclip" })
            {
                if(ctx.IO.Peek(t.Length) == t)
                {
                    ctx.IO.Skip(t.Length);
                    bool inverse = t == @"\iclip";
                    // One argument is a drawing path with Scale -1, two are a scale and a path,
                    // and four are rectangle corners; e.g. \clip(10,20,300,400) gives a rectangle
                    // from (10,20) to (300,400).
                    var args = ComplexArg(ctx, t, new int[] { 1, 2, 4 });
                    int argc = args.Count;
                    if(argc == 1) {
                        return new AssTagClipVector() { Scale = -1, Path = DrawParser.ParseDrawCommands(args[0].Item1), Inverse = inverse };
                    }
                    else if(argc == 2) {
                        return new AssTagClipVector() { Scale = int.Parse(args[0].Item1), Path = DrawParser.ParseDrawCommands(args[1].Item1), Inverse = inverse };
                    }
                    else if(argc == 4) {
                        Single[] nums = args.Select(arg => Single.Parse(arg.Item1, CultureInfo.InvariantCulture)).ToArray();
                        return new AssTagClipRectangle() { X1 = nums[0], Y1 = nums[1], X2 = nums[2], Y2 = nums[3] , Inverse = inverse };
                    }
                    throw new BadAssTagArgumentException();
                }
            }
            
            foreach(string t in parsingTags)
            {
                if(ctx.IO.Peek(t.Length) != t) continue;
                ctx.IO.Skip(t.Length);

                AssTag ret;
                switch(t)
                {
                    default: continue;

                    case @"\bord":      ret = new AssTagBorder() { Size = PositiveFloatArg(ctx, t)[0] }; break;
                    case @"\xbord":     ret = new AssTagXBorder() { Size = PositiveFloatArg(ctx, t)[0] }; break;
                    case @"\ybord":     ret = new AssTagYBorder() { Size = PositiveFloatArg(ctx, t)[0] }; break;
                    case @"\shad":      ret = new AssTagShadow() { Size = PositiveFloatArg(ctx, t)[0] }; break;
                    case @"\xshad":     ret = new AssTagXShadow() { Size = PositiveFloatArg(ctx, t)[0] }; break;
                    case @"\yshad":     ret = new AssTagYShadow() { Size = PositiveFloatArg(ctx, t)[0] }; break;
                    case @"\fsp":       ret = new AssTagLetterSpacing() { Spacing = FloatArg(ctx, t).FirstOrDefault() }; break;
                    case @"\fax":       ret = new AssTagXShear() { Value = FloatArg(ctx, t).FirstOrDefault() }; break;
                    case @"\fay":       ret = new AssTagYShear() { Value = FloatArg(ctx, t).FirstOrDefault() }; break;

                    case @"\pos":
                        var pos = PosArgs(ctx, t);
                        ret = new AssTagPosition() { Position = (pos.Item1, pos.Item2) };
                        break;

                    case @"\org":
                        var org = PosArgs(ctx, t);
                        ret = new AssTagRotationOrigin() { Position = (org.Item1, org.Item2) };
                        break;

                    case @"\move":
                        var move = MoveArgs(ctx, t);
                        if(move.Length == 4) ret = new AssTagMove() { StartPosition = (move[0], move[1]), EndPosition = (move[2], move[3]) };
                        else ret = new AssTagMove() { StartPosition = (move[0], move[1]), EndPosition = (move[2], move[3]), StartTime = move[4], EndTime = move[5] };
                        break;

                    case @"\fade":
                        var a = FadeComplexArgs(ctx, t);
                        ret = new AssTagFadeComplex() { Alpha1 = a.Item1, Alpha2 = a.Item2, Alpha3 = a.Item3, Time1 = a.Item4, Time2 = a.Item5, Time3 = a.Item6, Time4 = a.Item7  };
                        break;
                    case @"\fad": 
                        var f = FadeSimpleArgs(ctx, t);
                        ret = new AssTagFade() { StartTime = f.Item1, EndTime = f.Item2 };
                        break;
                    
                    case @"\frx":       ret = new AssTagXRotation() { Angle = FloatArg(ctx, t).FirstOrDefault() }; break;
                    case @"\fry":       ret = new AssTagYRotation() { Angle = FloatArg(ctx, t).FirstOrDefault() }; break;
                    case @"\frz":       ret = AssTagZArg(ctx, t); break;
                    case @"\fr":        ret = AssTagZArgAlt(ctx, t); break;

                    case @"\fn":        ret = new AssTagFontName() { Name = SingleArg(ctx, t) }; break;
                    case @"\fscx":      ret = new AssTagFontXScale() { Scale = PositiveFloatArg(ctx, t)[0] }; break;
                    case @"\fscy":      ret = new AssTagFontYScale() { Scale = PositiveFloatArg(ctx, t)[0] }; break;
                    case @"\fs":        ret = new AssTagFontSize() { Size = PositiveIntArg(ctx, t)[0] }; break;
                    case @"\fe":        ret = new AssTagFontEncoding() { Encoding = PositiveIntArg(ctx, t)[0] }; break;

                    case @"\blur":      ret = new AssTagBlurEdgesGauss() { Weight = PositiveFloatArg(ctx, t)[0] }; break;
                    case @"\be":        ret = new AssTagBlurEdges() { Times = PositiveIntArg(ctx, t)[0] }; break;
                    case @"\i":         ret = new AssTagItalic() { Enabled = BoolArg(ctx, t).FirstOrDefault() }; break;
                    case @"\u":         ret = new AssTagUnderline() { Enabled = BoolArg(ctx, t).FirstOrDefault() }; break;
                    case @"\s":         ret = new AssTagStrikeout() { Enabled = BoolArg(ctx, t).FirstOrDefault() }; break;
                    case @"\b":
                        var b = BoldArg(ctx, t);
                        ret = new AssTagBold() { Enabled = b.Item1, Weight = (int)Math.Floor(b.Item2) };
                        break;
                        
                    case @"\kf": case @"\ko": case @"\k": case @"\K": 
                        var k = KaraokeArg(ctx, t);
                        ret = new AssTagKaraoke() { Duration = k.Item1, KaraokeType = k.Item2 };
                        break;
                        
                    case @"\q":         ret = new AssTagWrapStyle() { Style = WrapStyleArg(ctx, t)[0] }; break;
                    case @"\r":
                        ret = new AssTagResetStyle() { Style = SingleArg(ctx, t) };
                        break;

                    case @"\alpha": case @"\1a": case @"\2a": case @"\3a": case @"\4a":
                        var al = AlphaArg(ctx, t);
                        ret = new AssTagAlpha() { Value = al.Item1, Target = al.Item2 };
                        break;

                    case @"\1c": case @"\2c": case @"\3c": case @"\4c": case @"\c":
                        var co = ColorArg(ctx, t);
                        ret = new AssTagColor() { 
                            Red = co.Item1, Green = co.Item2, Blue = co.Item3, 
                            Target = co.Item4, Short = co.Item5
                        };
                        break;

                    case @"\an": case @"\a":
                        var al2 = AlignmentArg(ctx, t);
                        ret = new AssTagAlignment() { Alignment = al2.Item1, Legacy = al2.Item2 };
                        break;
                    case @"\pbo":
                        ret = new AssTagBaselineOffset() { Y = FloatArg(ctx, t).FirstOrDefault() };
                        break;

                    case @"\p":         ret = new AssTagDraw() { Scale = PositiveIntArg(ctx, t)[0] }; break;
                    case @"\t":
                        var ani = AnimationArgs(ctx, t);
                        ret = new AssTagAnimation() { Tags = ani.Item1, StartTime = ani.Item2, EndTime = ani.Item3, Acceleration = ani.Item4 };
                        break;
                }
                // Meta spans from the backslash to where argument reading stopped; in \fs20\b1 the
                // \fs tag covers the five characters \fs20.
                ret.Meta = new Meta() 
                {
                    Start = globalPos,
                    End = ctx.IO.GlobalPos,
                    Text = ctx.IO.GlobalText.Substring(globalPos, ctx.IO.GlobalPos - globalPos)
                };
                // Only a positive scale starts drawing mode; \p0 is returned as a tag but leaves
                // DrawingTag as it was.
                if(ret is AssTagDraw drawing && drawing.Scale > 0)
                    ctx.DrawingTag = drawing;
                return ret;
            }

            // No known tag name matched at the reader position.
            throw new BadAssTagArgumentException();
        }

        /// <summary>
        /// Joins each run of adjacent comment items into one, with Meta spanning from the first
        /// start to the last end; "ab", "\N" and "cd" become "ab\Ncd". It empties the list passed
        /// in, so callers pass a fresh one.
        /// </summary>
        static List<AssTag> MergeComments(List<AssTag> tags)
        {
            if(tags == null || tags.Count == 0) return new List<AssTag>();
            List<AssTag> mergedTags = new List<AssTag> { tags[0] };
            tags.RemoveAt(0);
            while(tags.Count != 0)
            {
                AssTag tag = tags[0];
                tags.RemoveAt(0);
                if(mergedTags.Last() is AssTagComment last && tag is AssTagComment comment)
                {
                    AssTagComment comb = new AssTagComment() { Text = last.Text + comment.Text, Meta = new Meta() { 
                        Start = last.Meta.Start, End = comment.Meta.End, Text = last.Text + comment.Text
                    } };
                    mergedTags[mergedTags.Count - 1] = comb;
                }
                else
                    mergedTags.Add(tag);
            }
            return mergedTags;
        }

        /// <summary>
        /// Lazily splits text into items. \N, \n and \h become two-character comment items, any
        /// other backslash starts a tag read by ParseAssTag, and text up to the next backslash
        /// becomes one comment. Each step reads ctx.IO, so callers must finish enumerating before
        /// they change ctx.IO.
        /// </summary>
        static IEnumerable<AssTag> ParseAssTags(ParseContext ctx)
        {
            while(!ctx.IO.Eof)
            {
                if(ctx.IO.Peek(1) == "\\")
                {
                    var ctrlString = ctx.IO.Peek(2);
                    // The one-character entry matches only when the two-character peek returns a
                    // bare backslash; that item then skips a single character.
                    if(new string[] { @"\N", @"\n", @"\h", @"\" }.Contains(ctrlString))
                    {
                        AssTagComment tagC = new AssTagComment() { Text = ctx.IO.Peek(2) };
                        tagC.Meta = new Meta() 
                        {
                            Start = ctx.IO.GlobalPos,
                            End = ctx.IO.GlobalPos + 2,
                            Text = tagC.Text
                        };
                        ctx.IO.Skip(tagC.Text.Length);
                        yield return tagC;
                    }
                    else
                        yield return ParseAssTag(ctx);
                }
                else
                {
                    int globalPos = ctx.IO.GlobalPos;
                    while(!ctx.IO.Eof && ctx.IO.Peek(1) != "\\")
                        ctx.IO.Skip(1);
                    int end = ctx.IO.GlobalPos;
                    AssTagComment tagC = new AssTagComment() { Text = ctx.IO.GlobalText.Substring(globalPos, end - globalPos) };
                    tagC.Meta = new Meta() 
                    {
                        Start = globalPos,
                        End = end,
                        Text = tagC.Text
                    };
                    yield return tagC;
                }
            }
        }

        /// <summary>
        /// Iterates over top-level text. Each {...} block yields an opening marker, its tags with
        /// adjacent comments merged, and a closing marker. Text between blocks yields an AssText,
        /// or fills the pending drawing tag's path instead. Offsets here come from Pos and Text,
        /// while tag Meta uses GlobalPos and GlobalText.
        /// </summary>
        static IEnumerable<AssItem> ParseAss(ParseContext ctx)
        {
            while(!ctx.IO.Eof)
            {
                int globalPos = ctx.IO.Pos;
                if(ctx.IO.Peek(1) == "{")
                {
                    ctx.IO.Skip(1);
                    // Finds the closing brace first, rejecting a nested "{" and an unclosed block.
                    // The inner range handed to the tag parser therefore holds no braces.
                    while(true)
                    {
                        if(ctx.IO.Eof)
                            throw new Exception();
                        if(ctx.IO.Peek(1) == "{")
                            throw new UnexpectedCurlyBraceException();
                        if(ctx.IO.Peek(1) == "}")
                        {
                            ctx.IO.Skip(1);
                            break;
                        }
                        ctx.IO.Skip(1);
                    }
                    // blockEnd is just past the "}". For "{\b1}Hi" the block starts at 0, blockEnd
                    // is 5, and the inner reader covers 1 to 4, the text \b1.
                    int blockEnd = ctx.IO.Pos;
                    AssTagListOpening opening = new AssTagListOpening()
                    {
                        Meta = new Meta() { Start = globalPos, End = globalPos + 1, Text = "{" }
                    };
                    yield return opening;
                    // ToList and MergeComments finish all reading from the inner reader before any
                    // tag is yielded; the outer reader is restored before the closing marker.
                    var saveIO = ctx.IO;
                    ctx.IO = ctx.IO.Divide(globalPos + 1, blockEnd - 1);
                    foreach(AssTag tag in MergeComments(ParseAssTags(ctx).ToList()))
                        yield return tag;
                    ctx.IO = saveIO;
                    AssTagListEnding ending = new AssTagListEnding()
                    {
                        Meta = new Meta() { Start = blockEnd - 1, End = blockEnd, Text = "}" }
                    };
                    yield return ending;
                    continue;
                }
                // A text run ends at the next "{" or end of input; a "}" here is outside any block
                // and throws.
                while(!ctx.IO.Eof)
                {
                    if(ctx.IO.Peek(1) == "{")
                        break;
                    if(ctx.IO.Peek(1) == "}")
                        throw new UnexpectedCurlyBraceException();
                    ctx.IO.Skip(1);
                }
                int end = ctx.IO.Pos;
                string text = ctx.IO.Text.Substring(globalPos, end - globalPos);
                // Text after a positive \p tag is drawing commands, not display text. It becomes
                // that tag's Path and no text item is produced; clearing the pending tag makes
                // later text ordinary again.
                if(ctx.DrawingTag != null)
                {
                    ctx.DrawingTag.Path = DrawParser.ParseDrawCommands(text);
                    ctx.DrawingTag = null;
                }
                else
                {
                    AssText tagT = new AssText()
                    {
                        Text = text
                    };
                    tagT.Meta = new Meta()
                    {
                        Start = globalPos,
                        End = end,
                        Text = ctx.IO.Text.Substring(globalPos, end - globalPos)
                    };
                    yield return tagT;
                }
            }
        }

        /// <summary>
        /// Runs the parse on a worker task and waits at most 100 ms, then throws
        /// ParseTagsTookTooLongException if the parse has not finished. No cancellation token is
        /// passed, so the task keeps running after the timeout. The reader starts at position 0
        /// with a null global text.
        /// </summary>
        public static List<AssItem> Parse(string text)
        {
            try
            {
                var task = Task.Factory.StartNew<List<AssItem>>(() => 
                {
                    return ParseAss(new ParseContext() { IO = new MyIO(text, 0, null) }).ToList();
                }); 
                task.Wait(TimeSpan.FromMilliseconds(100));
                if(!task.IsCompleted)
                    throw new ParseTagsTookTooLongException();
                return task.Result;
            }
            catch(AggregateException ex) 
            {
                // Exceptions from the task arrive wrapped in AggregateException; rethrowing the
                // first inner one lets callers see the parser's own exception types.
                throw ex.InnerExceptions[0];
            }
        }

        /// <summary>
        /// Public, unlike the argument exceptions, so callers can tell a timeout from bad markup.
        /// </summary>
        public class ParseTagsTookTooLongException : Exception
        {
            public ParseTagsTookTooLongException() {}
        }
    }
}
