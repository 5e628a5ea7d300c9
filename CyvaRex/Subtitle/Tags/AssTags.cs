/*
 * Declares a plain data model for parsed subtitle markup. Every class here holds only
 * auto-properties and has no behavior, so any parsing, rendering or validation happens in the code
 * that reads and writes these objects. Line content derives from AssItem: AssTag covers override
 * tags, AssText covers literal text, and the two list markers sit beside them. Drawing paths use a
 * separate AssDrawCmd hierarchy built from AssDrawPoint values. Nesting is expressed with lists,
 * such as the animated tags inside AssTagAnimation and the path commands inside the draw and
 * vector clip tags.
 */
using System.Collections.Generic;
using System.Text;

namespace CyvaRex.Subtitle.Tags
{
    /// <summary>
    /// Root of every line item. The base exposes only Meta, so consumers must type-test the
    /// concrete subclass to tell tags, text and list markers apart.
    /// </summary>
    public class AssItem
    {
        public Meta Meta { get; set; }
    }

    /// <summary>
    /// Marker base with no members of its own. Lists typed as List&lt;AssTag&gt;, such as
    /// AssTagAnimation.Tags, accept only these subclasses, so AssText and the list markers can
    /// never be nested there.
    /// </summary>
    public class AssTag : AssItem { }

    public class AssTagAlignment : AssTag
    {
        public int Alignment { get; set; }
        public bool Legacy { get; set; }
    }

    public class AssTagAlpha : AssTag
    {
        public int Value { get; set; }
        public int Target { get; set; }
    }

    public class AssTagAnimation : AssTag
    {
        /// <summary>
        /// Has no initializer, so it is null until a caller assigns a list and should be checked
        /// before iterating.
        /// </summary>
        public List<AssTag> Tags { get; set; }
        public float StartTime { get; set; }
        public float EndTime { get; set; }
        public float Acceleration { get; set; }
    }

    public class AssTagBaselineOffset : AssTag
    {
        public float Y { get; set; }
    }

    public class AssTagBlurEdges : AssTag
    {
        public int Times { get; set; }
    }

    public class AssTagBlurEdgesGauss : AssTag
    {
        public float Weight { get; set; }
    }

    public class AssTagBold : AssTag
    {
        public bool Enabled { get; set; }
        public int Weight { get; set; }
    }

    public class AssTagBorder : AssTag
    {
        public float Size { get; set; }
    }

    public class AssTagClipRectangle : AssTag
    {
        public float X1 { get; set; }
        public float Y1 { get; set; }
        public float X2 { get; set; }
        public float Y2 { get; set; }
        public bool Inverse { get; set; }
    }

    public class AssTagClipVector : AssTag
    {
        public int Scale { get; set; }
        /// <summary>
        /// Null until assigned, unlike AssTagDraw.Path, which starts as an empty list.
        /// </summary>
        public List<AssDrawCmd> Path { get; set; }
        public bool Inverse { get; set; }
    }

    public class AssTagColor : AssTag
    {
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
        public int Target { get; set; }
        public bool Short { get; set; }
    }

    public class AssTagComment : AssTag
    {
        public string Text { get; set; }
    }

    public class AssTagDraw : AssTag
    {
        public int Scale { get; set; }
        /// <summary>
        /// Initialized to an empty list so commands can be appended straight away, though the
        /// setter still allows replacing it with null.
        /// </summary>
        public List<AssDrawCmd> Path { get; set; } = new List<AssDrawCmd>();
    }

    public class AssTagFade : AssTag
    {
        public float StartTime { get; set; }
        public float EndTime { get; set; }
    }

    public class AssTagFadeComplex : AssTag
    {
        public int Alpha1 { get; set; }
        public int Alpha2 { get; set; }
        public int Alpha3 { get; set; }
        public float Time1 { get; set; }
        public float Time2 { get; set; }
        public float Time3 { get; set; }
        public float Time4 { get; set; }
    }

    public class AssTagFontEncoding : AssTag
    {
        public int Encoding { get; set; }
    }

    public class AssTagFontName : AssTag
    {
        public string Name { get; set; }
    }

    public class AssTagFontSize : AssTag
    {
        public int Size { get; set; }
    }

    public class AssTagFontXScale : AssTag
    {
        public float Scale { get; set; }
    }

    public class AssTagFontYScale : AssTag
    {
        public float Scale { get; set; }
    }

    public class AssTagItalic : AssTag
    {
        public bool Enabled { get; set; }
    }

    public class AssTagKaraoke : AssTag
    {
        public float Duration { get; set; }
        public int KaraokeType { get; set; }
    }

    public class AssTagLetterSpacing : AssTag
    {
        public float Spacing { get; set; }
    }

    /// <summary>
    /// Derives from AssItem rather than AssTag, so it can sit in an item sequence but not inside
    /// AssTagAnimation.Tags.
    /// </summary>
    public class AssTagListEnding : AssItem { }

    /// <summary>
    /// Like AssTagListEnding, this is an AssItem rather than an AssTag and carries nothing beyond
    /// Meta.
    /// </summary>
    public class AssTagListOpening : AssItem { }

    public class AssTagMove : AssTag
    {
        /// <summary>
        /// These are value tuples, so a fresh instance reports (0, 0) for both positions rather
        /// than null.
        /// </summary>
        public (float, float) StartPosition { get; set; }
        public (float, float) EndPosition { get; set; }
        public float StartTime { get; set; }
        public float EndTime { get; set; }
    }

    public class AssTagPosition : AssTag
    {
        /// <summary>
        /// Defaults to (0, 0) when never set, and no flag distinguishes an unset position from a
        /// deliberate origin.
        /// </summary>
        public (float, float) Position { get; set; }
    }

    public class AssTagResetStyle : AssTag
    {
        public string Style { get; set; }
    }

    public class AssTagRotationOrigin : AssTag
    {
        public (float, float) Position { get; set; }
    }

    public class AssTagShadow : AssTag
    {
        public float Size { get; set; }
    }

    public class AssTagStrikeout : AssTag
    {
        public bool Enabled { get; set; }
    }

    public class AssTagUnderline : AssTag
    {
        public bool Enabled { get; set; }
    }

    public class AssTagWrapStyle : AssTag
    {
        public int Style { get; set; }
    }

    public class AssTagXBorder : AssTag
    {
        public float Size { get; set; }
    }

    public class AssTagXRotation : AssTag
    {
        public float Angle { get; set; }
    }

    public class AssTagXShadow : AssTag
    {
        public float Size { get; set; }
    }

    public class AssTagXShear : AssTag
    {
        public float Value { get; set; }
    }

    public class AssTagYBorder : AssTag
    {
        public float Size { get; set; }
    }

    public class AssTagYRotation : AssTag
    {
        public float Angle { get; set; }
    }

    public class AssTagYShadow : AssTag
    {
        public float Size { get; set; }
    }

    public class AssTagYShear : AssTag
    {
        public float Value { get; set; }
    }

    public class AssTagZRotation : AssTag
    {
        public float Angle { get; set; }
        public bool Short { get; set; }
    }

    /// <summary>
    /// Holds literal text between tags, and Text is null on a new instance.
    /// </summary>
    public class AssText : AssItem
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// A reference type, so commands that share one AssDrawPoint instance see each other's edits to
    /// X and Y.
    /// </summary>
    public class AssDrawPoint
    {
        public float X { get; set; }
        public float Y { get; set; }
    }

    /// <summary>
    /// A separate root from AssItem with its own Meta, so draw commands cannot appear in item
    /// sequences and are reached only through a tag's Path list.
    /// </summary>
    public class AssDrawCmd
    {
        public Meta Meta { get; set; }
    }

    public class AssDrawCmdBezier : AssDrawCmd
    {
        /// <summary>
        /// The tuple itself is a value, but each of its three elements is an AssDrawPoint reference
        /// that may be null.
        /// </summary>
        public (AssDrawPoint, AssDrawPoint, AssDrawPoint) Points { get; set; }
    }

    /// <summary>
    /// Carries no data, so its type alone identifies the command.
    /// </summary>
    public class AssDrawCmdCloseSpline : AssDrawCmd { }

    public class AssDrawCmdExtendSpline : AssDrawCmd
    {
        /// <summary>
        /// Null until assigned, and no point count is enforced here.
        /// </summary>
        public List<AssDrawPoint> Points { get; set; }
    }

    public class AssDrawCmdLine : AssDrawCmd
    {
        /// <summary>
        /// Null until assigned, and any number of points, including none, is accepted.
        /// </summary>
        public List<AssDrawPoint> Points { get; set; }
    }

    public class AssDrawCmdMove : AssDrawCmd
    {
        public AssDrawPoint Pos { get; set; }
        public bool Close { get; set; }
    }

    public class AssDrawCmdSpline : AssDrawCmd
    {
        /// <summary>
        /// Null until assigned, and the class places no limit on how many points it holds.
        /// </summary>
        public List<AssDrawPoint> Points { get; set; }
    }
}
