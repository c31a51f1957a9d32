// Stand-in of Android's graphics for the phone stand-in, drawing with SkiaSharp.
namespace Android.Graphics
{
    /// <summary>Only ever passed as null (BitmapFactory's outPadding).</summary>
    public class Rect
    {
    }
}
