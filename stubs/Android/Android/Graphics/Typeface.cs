// Stand-in of Android's graphics for the phone stand-in, drawing with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Typeface
    {
        static Typeface defaultTypeface;

        internal SKTypeface Sk { get; }

        internal Typeface(SKTypeface sk)
        {
            Sk = sk;
        }

        /// <summary>
        /// Loads a font file from the app's assets. A missing asset throws what AssetManager.Open
        /// throws; a file that is no font throws InvalidOperationException (Android throws a
        /// RuntimeException in both cases).
        /// </summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            var ms = new MemoryStream();
            using (Stream s = mgr.Open(path))
            {
                s.CopyTo(ms);
            }
            ms.Position = 0;
            SKTypeface sk = SKTypeface.FromStream(ms);
            if (sk == null)
                throw new InvalidOperationException("Native typeface cannot be made: " + path);
            return new Typeface(sk);
        }

        /// <summary>The typeface of a new Paint: a sans-serif installed font, else Skia's default.</summary>
        internal static Typeface Default
        {
            get
            {
                if (defaultTypeface == null)
                {
                    SKTypeface sk = null;
                    foreach (string family in new[] { "Roboto", "DejaVu Sans", "Liberation Sans", "Noto Sans" })
                    {
                        sk = SKTypeface.FromFamilyName(family);
                        if (sk != null && sk.FamilyName == family)
                            break;
                        sk = null;
                    }
                    defaultTypeface = new Typeface(sk ?? SKTypeface.Default);
                }
                return defaultTypeface;
            }
        }
    }
}
