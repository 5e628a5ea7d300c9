/*
 * Defines the in-memory model of a subtitle document that the writers turn into files.
 * SubtitleData bundles the format, the event items, the styles, the script-wide properties and any
 * embedded attachments. AssColor stores colours with an inverted alpha, where 0 is opaque. It
 * converts to and from Android and System.Drawing colours by taking 255 minus the alpha in each
 * direction. Each assignment to SubtitleItem.Text parses the override tags again.
 * SubtitleProperties reports every setter call through PropertyChanged so that bound views can
 * refresh.
 */
using CyvaRex.Subtitle.Tags;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CyvaRex.Subtitle
{
    /// <summary>
    /// Colour stored as separate integer channels; A counts transparency, so 0 is opaque and 255 is
    /// invisible, which is the reverse of the platform colour types.
    /// </summary>
    [Serializable]
    public class AssColor
    {
        public AssColor(int a, int r, int g, int b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public int A { get; set; }

        public int R { get; set; }

        public int G { get; set; }

        public int B { get; set; }

        public Android.Graphics.Color ToAndroidColor()
        {
            // Flips alpha back to opacity for Android, so an internal A of 0 becomes 255, fully
            // opaque.
            return new Android.Graphics.Color(R, G, B, 255 - A);
        }

        public System.Drawing.Color ToSystemColor()
        {
            // FromArgb takes alpha first; an internal A of 64 gives an opacity of 191.
            return System.Drawing.Color.FromArgb(255 - A, R, G, B);
        }

        /// <summary>
        /// Writes the &amp;HAABBGGRR form with blue before red; AssColor(0,255,255,255) gives
        /// &amp;H00FFFFFF, and AssColor(0,0,0,255) gives &amp;H00FF0000.
        /// </summary>
        public override string ToString()
        {
            // Internally, alpha 00 is fully opaque and alpha FF is fully transparent, contrary to how it is displayed in the style editor but the same as in styles
            return string.Format("&H{0:X2}{1:X2}{2:X2}{3:X2}", A, B, G, R);
        }

        public static AssColor FromAndroidColor(Android.Graphics.Color color)
        {
            // Converts platform opacity into the inverted alpha, so an opaque colour with A 255 is
            // stored as 0; ToAndroidColor reverses this exactly.
            return new AssColor(255 - color.A, color.R, color.G, color.B);
        }

        public static AssColor FromSystemColor(System.Drawing.Color color)
        {
            // Uses the same inversion as FromAndroidColor; a System colour with A 128 is stored as
            // 127.
            return new AssColor(255 - color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Switches A in place between the transparency and opacity conventions; calling it twice
        /// restores the original value.
        /// </summary>
        public void InvertAlpha()
        {
            A = 255 - A;
        }
    }

    /// <summary>
    /// Embedded file carried with a subtitle document; Data holds its raw bytes.
    /// </summary>
    [Serializable]
    public class SubtitleAttachment
    {
        public string Filename { get; set; }
        public AttachmentType Type { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// Root object handed to the writers; the lists and Properties start non-null and empty, so
    /// code can add to them without null checks.
    /// </summary>
    [Serializable]
    public class SubtitleData
    {
        public SubtitleFormat Format { get; set; }
        /// <summary>
        /// Kept in order; SrtWriter numbers the Dialogue entries by their position in this list.
        /// </summary>
        public List<SubtitleItem> Items { get; set; } = new List<SubtitleItem>();
        public List<SubtitleStyle> Styles { get; set; } = new List<SubtitleStyle>();
        public SubtitleProperties Properties { get; set; } = new SubtitleProperties();
        public List<SubtitleAttachment> Attachments { get; set; } = new List<SubtitleAttachment>();
    }

    [Serializable]
    public class SubtitleItem
    {
        /// <summary>
        /// The setter keeps Tags and HasAnimationTags in step with the text, so change Text rather
        /// than the derived state; the field's initial empty value bypasses the setter, which
        /// leaves Tags null until Text is first assigned.
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                // Reset first so that a parse failure cannot keep the flag from the previous text.
                HasAnimationTags = false;
                try
                {
                    Tags = CyvaRex.Subtitle.Tags.AssTagParser.Parse(text);
                    // True when any parsed tag is a move, karaoke, animation, fade or complex fade
                    // tag; any other kind of tag leaves it false.
                    HasAnimationTags = Tags.Exists(tag => tag is AssTagMove || tag is AssTagKaraoke || tag is AssTagAnimation || tag is AssTagFade || tag is AssTagFadeComplex);
                }
                catch
                {
                    // Any exception from parsing lands here, including the one raised when a null
                    // result reaches Exists; Tags becomes null and HasAnimationTags stays false,
                    // so readers must check Tags for null.
                    Tags = null;
                }
            }
        }

        /// <summary>
        /// Milliseconds, as SrtWriter formats them; -1 marks a time that has not been set.
        /// </summary>
        public int StartTime { get; set; } = -1;

        /// <summary>
        /// Uses the same unit and the same -1 default as StartTime.
        /// </summary>
        public int EndTime { get; set; } = -1;

        private string text = string.Empty;

        public string StyleName { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Effect { get; set; } = string.Empty;

        /// <summary>
        /// Parsed form of Text, set only through the Text setter; it is null before the first
        /// assignment and after a parse failure.
        /// </summary>
        public List<AssItem> Tags { get; private set; }

        public bool HasAnimationTags { get; private set; }

        /// <summary>
        /// SrtWriter exports only Dialogue items and skips every other event type.
        /// </summary>
        public EventType EventType { get; set; }

        public int Layer { get; set; }

        public float MarginL { get; set; }

        public float MarginR { get; set; }

        public float MarginV { get; set; }
    }

    /// <summary>
    /// Script-wide settings; every setter raises PropertyChanged with the property's name even when
    /// the value is unchanged, so listeners can see repeated notifications.
    /// </summary>
    [Serializable]
    public class SubtitleProperties : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to 0, while the play resolution fields start at -1.
        /// </summary>
        private int wrapStyle;

        /// <summary>
        /// PlayResX and PlayResY both start at -1 until a value is assigned.
        /// </summary>
        public int PlayResX
        {
            get
            {
                return playResX;
            }
            set
            {
                playResX = value;
                OnPropertyChanged("PlayResX");
            }
        }

        public int PlayResY
        {
            get
            {
                return playResY;
            }
            set
            {
                playResY = value;
                OnPropertyChanged("PlayResY");
            }
        }

        public int WrapStyle
        {
            get
            {
                return wrapStyle;
            }
            set
            {
                wrapStyle = value;
                OnPropertyChanged("WrapStyle");
            }
        }

        public bool ScaledBorderAndShadow
        {
            get
            {
                return scaledBorderAndShadow;
            }
            set
            {
                scaledBorderAndShadow = value;
                OnPropertyChanged("ScaledBorderAndShadow");
            }
        }

        public string YCbCrMatrix
        {
            get
            {
                return yCbCrMatrix;
            }
            set
            {
                yCbCrMatrix = value;
                OnPropertyChanged("YCbCrMatrix");
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Script
        {
            get
            {
                return script;
            }
            set
            {
                script = value;
                OnPropertyChanged("Script");
            }
        }

        public string Translation
        {
            get
            {
                return translation;
            }
            set
            {
                translation = value;
                OnPropertyChanged("Translation");
            }
        }

        public string Editing
        {
            get
            {
                return editing;
            }
            set
            {
                editing = value;
                OnPropertyChanged("Editing");
            }
        }

        public string Timing
        {
            get
            {
                return timing;
            }
            set
            {
                timing = value;
                OnPropertyChanged("Timing");
            }
        }

        public string SynchPoint
        {
            get
            {
                return synchPoint;
            }
            set
            {
                synchPoint = value;
                OnPropertyChanged("SynchPoint");
            }
        }

        public string UpdatedBy
        {
            get
            {
                return updatedBy;
            }
            set
            {
                updatedBy = value;
                OnPropertyChanged("UpdatedBy");
            }
        }

        public string UpdateDetails
        {
            get
            {
                return updateDetails;
            }
            set
            {
                updateDetails = value;
                OnPropertyChanged("UpdateDetails");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass their names explicitly, so CallerMemberName fills the name in only when
        /// a caller leaves it out; the null-conditional call does nothing when there are no
        /// subscribers.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private int playResX = -1;

        private int playResY = -1;

        /// <summary>
        /// Starts true rather than at the bool default of false.
        /// </summary>
        private bool scaledBorderAndShadow = true;

        /// <summary>
        /// The matrix used for the color conversions
        /// </summary>
        private string yCbCrMatrix = "None";

        /// <summary>
        /// The title of the script
        /// </summary>
        private string title = "";

        /// <summary>
        /// Name of the person who created the file subtitle
        /// </summary>
        private string script = "";

        /// <summary>
        /// Name of the person who translated the subtitle
        /// </summary>
        private string translation = "";

        /// <summary>
        /// Name of the person who edited the subtitle
        /// </summary>
        private string editing = "";

        /// <summary>
        /// Name of the person who timed the subtitle
        /// </summary>
        private string timing = "";

        /// <summary>
        /// Any note regarding synch
        /// </summary>
        private string synchPoint = "";

        /// <summary>
        /// This element is used to store the name of the person who last updated the script
        /// </summary>
        private string updatedBy = "";

        /// <summary>
        /// This element is used to store details of changes to the script
        /// </summary>
        private string updateDetails = "";
    }

    /// <summary>
    /// Named style holding font, colour, border, margin and layout values; the nullable members
    /// stay null when unset, as they do in the default style.
    /// </summary>
    [Serializable]
    public class SubtitleStyle
    {
        /// <summary>
        /// Built once by the static constructor and shared by all callers; both the list and its
        /// style are mutable, so any change made through it is seen everywhere.
        /// </summary>
        public static readonly List<SubtitleStyle> DefaultStyles;
        
        public string Name { get; set; }

        public string Fontname { get; set; }

        public float Fontsize { get; set; }

        public AssColor PrimaryColour { get; set; }

        public AssColor SecondaryColour { get; set; }

        public AssColor OutlineColour { get; set; }

        public AssColor BackColour { get; set; }

        public bool Bold { get; set; }

        public bool Italic { get; set; }

        public bool Underline { get; set; }

        public bool Strikeout { get; set; }

        public float ScaleX { get; set; }

        public float ScaleY { get; set; }

        public float Spacing { get; set; }

        public float Rotation { get; set; }

        public bool OpaqueBox { get; set; }

        public float Outline { get; set; }

        public float Shadow { get; set; }
        
        /// <summary>
        /// ShadowX and ShadowY stay null unless they are assigned; the default style fills only
        /// Shadow.
        /// </summary>
        public float? ShadowX { get; set; }

        public float? ShadowY { get; set; }

        public int Alignment { get; set; }

        public float MarginL { get; set; }

        public float MarginR { get; set; }

        public float MarginV { get; set; }

        public int Encoding { get; set; }

        public float? LetterSpacing { get; set; }

        public (float, float)? Pivot { get; set; }

        public float? BlurStrength { get; set; }

        /// <summary>
        /// Runs once before the type is first used and builds a single style named Default.
        /// </summary>
        static SubtitleStyle()
        {
            DefaultStyles = new List<SubtitleStyle>
            {
                new SubtitleStyle
                {
                    // The colours are opaque white primary, opaque blue secondary (B 255), and
                    // opaque black outline and back, because a first AssColor argument of 0 means
                    // no transparency; Fontname is empty and the nullable extras stay unset.
                    Name = "Default",
                    Fontname = "",
                    Fontsize = 60,
                    PrimaryColour = new AssColor(0, 255, 255, 255),
                    SecondaryColour = new AssColor(0, 0, 0, 255),
                    OutlineColour = new AssColor(0, 0, 0, 0),
                    BackColour = new AssColor(0,0,0,0),
                    Bold = false,
                    Underline = false,
                    Italic = false,
                    Strikeout = false,
                    ScaleX = 100,
                    ScaleY = 100,
                    Spacing = 0,
                    Rotation = 0,
                    OpaqueBox = false,
                    Outline = 3,
                    Shadow = 3,
                    Alignment = 2,
                    MarginL = 15,
                    MarginR = 15,
                    MarginV = 15,
                    Encoding = 0
                }
            };
        }
    }
}
