// Stand-in for android.graphics over SkiaSharp: Bitmap, Canvas, Paint, Typeface, mask filters, drawables.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Sk;

        internal Bitmap(SKBitmap bitmap)
        {
            Sk = bitmap;
            AllocationByteCount = bitmap.ByteCount;
        }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));

        /// <summary>
        /// After Recycle these throw, since Sk is null; an Android bitmap still reports its size
        /// after it is recycled.
        /// </summary>
        public int Width => Sk.Width;
        public int Height => Sk.Height;
        public bool IsRecycled => Sk == null;
        public int AllocationByteCount { get; }

        public void Reconfigure(int width, int height, Config config)
        {
            // As on a phone, the new size has to fit in the memory the bitmap was made with
            if (width * height * 4 > AllocationByteCount) throw new Java.Lang.Throwable("Bitmap not large enough to support new configuration");
            Sk.Dispose();
            Sk = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
        }

        public void EraseColor(int color) => Sk.Erase(new SKColor((uint)color));

        public int GetPixel(int x, int y) => (int)(uint)Sk.GetPixel(x, y);

        public void Recycle()
        {
            Sk?.Dispose();
            Sk = null;
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var data = Sk.Encode(SKEncodedImageFormat.Png, quality))
                data.SaveTo(stream);
            // Always true here, while Android's compress reports failure by returning false.
            return true;
        }

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Png = new CompressFormat();
        }
    }

    public class Canvas : Java.Lang.Object
    {
        internal readonly SKCanvas Sk;

        public Canvas(Bitmap bitmap) { Sk = new SKCanvas(bitmap.Sk); }

        public void Rotate(float degrees, float px, float py) => Sk.RotateDegrees(degrees, px, py);

        public void Translate(float dx, float dy) => Sk.Translate(dx, dy);

        public void DrawRect(float left, float top, float right, float bottom, Paint paint) => Sk.DrawRect(SKRect.Create(left, top, right - left, bottom - top), paint.Sk);
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public class Typeface : Java.Lang.Object
    {
        internal readonly SKTypeface Sk;

        private Typeface(SKTypeface typeface) { Sk = typeface; }

        public static Typeface Default { get; } = new Typeface(SKTypeface.Default);

        public static Typeface CreateFromFile(Java.IO.File file) => CreateFromFile(file.AbsolutePath);

        public static Typeface CreateFromFile(string path) => new Typeface(SKTypeface.FromFile(path) ?? throw new Java.Lang.Throwable("Font asset not found " + path));

        public TypefaceStyle Style => (TypefaceStyle)((Sk.FontWeight >= 600 ? 1 : 0) | (Sk.FontSlant != SKFontStyleSlant.Upright ? 2 : 0));
    }

    public class MaskFilter : Java.Lang.Object
    {
        internal SKMaskFilter Sk;
    }

    public class BlurMaskFilter : MaskFilter
    {
        public BlurMaskFilter(float radius, Blur style) { Sk = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, radius / 2); }

        public sealed class Blur : Java.Lang.Object
        {
            public static readonly Blur Normal = new Blur();
        }
    }

    public class Paint : Java.Lang.Object
    {
        internal readonly SKPaint Sk = new SKPaint();
        internal Typeface Typeface = Typeface.Default;

        public bool AntiAlias { get => Sk.IsAntialias; set => Sk.IsAntialias = value; }
        public Color Color { get => new Color((int)(uint)Sk.Color); set => Sk.Color = new SKColor((uint)value.ToArgb()); }
        public float StrokeWidth { get => Sk.StrokeWidth; set => Sk.StrokeWidth = value; }
        public float TextSize { get; set; } = 12;
        public float TextScaleX { get; set; } = 1;
        public float TextSkewX { get; set; }
        public bool FakeBoldText { get; set; }
        public bool UnderlineText { get; set; }
        public bool StrikeThruText { get; set; }
        public float LetterSpacing { get; set; }
        public Align TextAlign { get; set; } = Align.Left;

        public void SetStyle(Style style) => Sk.Style = style == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.Fill;

        public Typeface SetTypeface(Typeface typeface) => Typeface = typeface ?? Typeface.Default;

        /// <summary>
        /// A radius of 0 still sets a drop shadow here, only unblurred; on Android a radius of 0
        /// removes the shadow layer.
        /// </summary>
        public void SetShadowLayer(float radius, float dx, float dy, Color shadowColor) => Sk.ImageFilter = SKImageFilter.CreateDropShadow(dx, dy, radius / 2, radius / 2, new SKColor((uint)shadowColor.ToArgb()));

        public void ClearShadowLayer() => Sk.ImageFilter = null;

        public MaskFilter SetMaskFilter(MaskFilter filter)
        {
            Sk.MaskFilter = filter?.Sk;
            return filter;
        }

        internal SKFont Font() => new SKFont(Typeface.Sk, TextSize, TextScaleX, TextSkewX) { Embolden = FakeBoldText };

        public FontMetrics GetFontMetrics()
        {
            using (var font = Font())
            {
                var m = font.Metrics;
                return new FontMetrics { Top = m.Top, Ascent = m.Ascent, Descent = m.Descent, Bottom = m.Bottom, Leading = m.Leading };
            }
        }

        public class FontMetrics : Java.Lang.Object
        {
            public float Top;
            public float Ascent;
            public float Descent;
            public float Bottom;
            public float Leading;
        }

        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style();
            public static readonly Style Stroke = new Style();
        }

        public sealed class Align : Java.Lang.Object
        {
            public static readonly Align Left = new Align();
            public static readonly Align Center = new Align();
            public static readonly Align Right = new Align();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }

        public Bitmap Bitmap { get; }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }

        public Color Color { get; }
    }
}
