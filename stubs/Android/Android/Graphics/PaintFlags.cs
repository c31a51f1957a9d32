// Stand-in of Android's graphics for the phone stand-in, drawing with SkiaSharp.
using System;

namespace Android.Graphics
{
    [Flags]
    public enum PaintFlags
    {
        UnderlineText = 8
    }
}
