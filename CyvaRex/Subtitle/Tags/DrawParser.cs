/*
 * Turns a drawing string of command letters and coordinates into AssDrawCmd objects, each with a
 * Meta giving its span in the input. Tokens are split on whitespace. A token starting with a
 * letter opens a command, and the numbers after it are read in X, Y pairs until the next letter
 * token. Expect then checks each command's point count. A bad number, an odd count of numbers, a
 * wrong point count or an unknown letter throws FormatException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace CyvaRex.Subtitle.Tags
{
    public static class DrawParser
    {
        // Each command letter with its coordinates, e.g. "l 10 0 10 10"
        public static List<AssDrawCmd> ParseDrawCommands(string text)
        {
            List<AssDrawCmd> commands = new List<AssDrawCmd>();
            // A null text gives no tokens and so an empty list.
            var tokens = Regex.Matches(text ?? "", @"\S+").Cast<Match>().ToList();
            int i = 0;
            while (i < tokens.Count)
            {
                Match command = tokens[i++];
                List<AssDrawPoint> points = new List<AssDrawPoint>();
                Match last = command;
                // A coordinate is any token whose first character is not a letter, so "-5" and
                // "0.5" qualify, while "e5" starts a new command.
                while (i < tokens.Count && !Char.IsLetter(tokens[i].Value[0]))
                {
                    if (i + 1 >= tokens.Count)
                        throw new FormatException("Drawing coordinate without its pair: " + tokens[i].Value);
                    points.Add(new AssDrawPoint() { X = Number(tokens[i].Value), Y = Number(tokens[i + 1].Value) });
                    last = tokens[i + 1];
                    i += 2;
                }
                // For "l 10 0 10 10" the span runs from 0 to the end of the last "10", 12, and
                // Text is that substring; a command with no points spans only its letter.
                Meta meta = new Meta() { Start = command.Index, End = last.Index + last.Length, Text = text.Substring(command.Index, last.Index + last.Length - command.Index) };
                switch (command.Value)
                {
                    case "m":
                    case "n":
                        Expect(points, 1, 1, command.Value);
                        // Close is true only for "m"; "n" sets the position the same way with
                        // Close false.
                        commands.Add(new AssDrawCmdMove() { Pos = points[0], Close = command.Value == "m", Meta = meta });
                        break;
                    case "l":
                        Expect(points, 1, int.MaxValue, command.Value);
                        commands.Add(new AssDrawCmdLine() { Points = points, Meta = meta });
                        break;
                    case "b":
                        Expect(points, 3, 3, command.Value);
                        commands.Add(new AssDrawCmdBezier() { Points = (points[0], points[1], points[2]), Meta = meta });
                        break;
                    case "s":
                        Expect(points, 3, int.MaxValue, command.Value);
                        commands.Add(new AssDrawCmdSpline() { Points = points, Meta = meta });
                        break;
                    case "p":
                        Expect(points, 1, int.MaxValue, command.Value);
                        commands.Add(new AssDrawCmdExtendSpline() { Points = points, Meta = meta });
                        break;
                    case "c":
                        Expect(points, 0, 0, command.Value);
                        commands.Add(new AssDrawCmdCloseSpline() { Meta = meta });
                        break;
                    // Letters must stand alone: "m10" is a single token, read as an unknown
                    // command.
                    default:
                        throw new FormatException("Unknown drawing command: " + command.Value);
                }
            }
            return commands;
        }

        static float Number(string s)
        {
            // Float style with the invariant culture accepts a sign, a dot and an exponent, as in
            // "-1.5e2", but not a comma.
            if (!Single.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out Single n))
                throw new FormatException("Invalid drawing coordinate: " + s);
            return n;
        }

        static void Expect(List<AssDrawPoint> points, int min, int max, string command)
        {
            if (points.Count < min || points.Count > max)
                throw new FormatException($"Wrong number of points for drawing command {command}: {points.Count}");
        }
    }
}
