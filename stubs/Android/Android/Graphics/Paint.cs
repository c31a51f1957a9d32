// Stand-in of Android's graphics for the phone stand-in, drawing with SkiaSharp.
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>Colour, alpha and text settings, kept as an SKPaint and an SKFont.</summary>
    public class Paint
    {
        internal readonly SKPaint SkPaint = new SKPaint { Color = SKColors.Black, IsAntialias = false };
        internal readonly SKFont SkFont = new SKFont(Typeface.Default.Sk, 12f) { Edging = SKFontEdging.Alias };

        public int Alpha
        {
            get { return SkPaint.Color.Alpha; }
            set { SkPaint.Color = SkPaint.Color.WithAlpha((byte)System.Math.Clamp(value, 0, 255)); }
        }

        public Color Color
        {
            get { return Color.FromSK(SkPaint.Color); }
            set { SkPaint.Color = value.ToSK(); }
        }

        public bool AntiAlias
        {
            get { return SkPaint.IsAntialias; }
            set
            {
                SkPaint.IsAntialias = value;
                SkFont.Edging = value ? SKFontEdging.Antialias : SKFontEdging.Alias;
            }
        }

        public bool SubpixelText
        {
            get { return SkFont.Subpixel; }
            set { SkFont.Subpixel = value; }
        }

        public float TextSize
        {
            get { return SkFont.Size; }
            set { SkFont.Size = value; }
        }

        /// <summary>Null goes back to the default typeface; returns the typeface given, as Android.</summary>
        public Typeface SetTypeface(Typeface typeface)
        {
            SkFont.Typeface = (typeface ?? Typeface.Default).Sk;
            return typeface;
        }
    }
}
