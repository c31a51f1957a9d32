// Stand-in of Android's graphics for the phone stand-in, drawing with SkiaSharp.
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>A colour as Android's packed ARGB int.</summary>
    public struct Color
    {
        readonly int argb;

        /// <summary>
        /// Internal in this stub, whereas Xamarin's Color(int argb) constructor is public.
        /// </summary>
        internal Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Green => new Color(unchecked((int)0xFF00FF00));

        internal int ToArgb()
        {
            return argb;
        }

        internal SKColor ToSK()
        {
            return new SKColor(unchecked((uint)argb));
        }

        internal static Color FromSK(SKColor c)
        {
            return new Color(unchecked((int)(uint)c));
        }

        public override string ToString()
        {
            return "#" + unchecked((uint)argb).ToString("X8");
        }
    }
}
