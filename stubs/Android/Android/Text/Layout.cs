// Stand-in of Android's text layout for the phone stand-in, drawing with SkiaSharp.
namespace Android.Text
{
    public abstract class Layout
    {
        public enum Alignment
        {
            AlignNormal,
            AlignOpposite,
            AlignCenter
        }

        public abstract int LineCount { get; }

        public abstract void Draw(Android.Graphics.Canvas canvas);
    }
}
