// Stand-in of Android's graphics for the phone stand-in, drawing with SkiaSharp.
namespace Android.Graphics
{
    /// <summary>A scale-only matrix, all the app uses.</summary>
    public class Matrix
    {
        internal float ScaleX { get; private set; } = 1f;
        internal float ScaleY { get; private set; } = 1f;

        public bool PostScale(float sx, float sy)
        {
            ScaleX *= sx;
            ScaleY *= sy;
            return true;
        }
    }
}
