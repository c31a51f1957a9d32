// Stand-in of Android's text layout for the phone stand-in, drawing with SkiaSharp.
namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint
    {
    }
}
