// Stand-in of Android's graphics for the phone stand-in, drawing with SkiaSharp.
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>Draws straight into a Bitmap's pixels.</summary>
    public class Canvas
    {
        readonly Bitmap bitmap;

        internal SKCanvas Sk { get; }

        public Canvas(Bitmap bitmap)
        {
            this.bitmap = bitmap;
            Sk = new SKCanvas(bitmap.Sk);
        }

        public int Width => bitmap.Width;

        public int Height => bitmap.Height;

        /// <summary>Fills the whole clip with the colour, blended over what is there (SRC_OVER), as Android.</summary>
        public void DrawColor(Color color)
        {
            Sk.DrawColor(color.ToSK(), SKBlendMode.SrcOver);
        }

        public int Save()
        {
            return Sk.Save();
        }

        public void Restore()
        {
            Sk.Restore();
        }

        public void Translate(float dx, float dy)
        {
            Sk.Translate(dx, dy);
        }

        /// <summary>The paint, if any, gives the alpha.</summary>
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            Sk.DrawBitmap(bitmap.Sk, left, top, paint?.SkPaint);
        }
    }
}
