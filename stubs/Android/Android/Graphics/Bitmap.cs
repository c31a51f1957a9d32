// Stand-in of Android's graphics for the phone stand-in, drawing with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>An image in memory, kept as a premultiplied N32 SKBitmap.</summary>
    public class Bitmap
    {
        public enum Config
        {
            Argb8888
        }

        public enum CompressFormat
        {
            Jpeg,
            Png
        }

        SKBitmap sk;
        readonly int width, height;

        internal Bitmap(SKBitmap sk)
        {
            this.sk = sk;
            width = sk.Width;
            height = sk.Height;
        }

        /// <summary>The pixels; throws after Recycle, as Android does when a recycled bitmap is used.</summary>
        internal SKBitmap Sk
        {
            get
            {
                if (sk == null)
                    throw new InvalidOperationException("Canvas: trying to use a recycled bitmap");
                return sk;
            }
        }

        internal bool IsRecycled => sk == null;

        /// <summary>Still answers after Recycle, as on Android.</summary>
        public int Width => width;

        public int Height => height;

        public void Recycle()
        {
            if (sk != null)
            {
                sk.Dispose();
                sk = null;
            }
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            if (quality < 0 || quality > 100)
                throw new ArgumentException("quality must be 0..100");
            var skFormat = format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;
            using (SKImage image = SKImage.FromBitmap(Sk))
            using (SKData data = image.Encode(skFormat, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
            }
            return true;
        }

        internal void SavePng(string path)
        {
            using (var fs = new FileStream(path, FileMode.Create))
            {
                Compress(CompressFormat.Png, 100, fs);
            }
        }

        /// <summary>A new mutable bitmap, all transparent.</summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentException("width and height must be > 0");
            var sk = new SKBitmap(new SKImageInfo(width, height));
            sk.Erase(SKColors.Transparent);
            return new Bitmap(sk);
        }

        /// <summary>
        /// A new bitmap of the source's sub-rectangle scaled by m: round(width * sx) by
        /// round(height * sy). Always a new bitmap, even when nothing changes.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            if (x < 0 || y < 0)
                throw new ArgumentException("x and y must be >= 0");
            if (width <= 0 || height <= 0)
                throw new ArgumentException("width and height must be > 0");
            if (x + width > source.Width)
                throw new ArgumentException("x + width must be <= bitmap.width()");
            if (y + height > source.Height)
                throw new ArgumentException("y + height must be <= bitmap.height()");
            // Only the matrix's scale is used here; Android applies the whole matrix, so rotation,
            // skew and translation are lost.
            float sx = m == null ? 1f : m.ScaleX;
            float sy = m == null ? 1f : m.ScaleY;
            Bitmap result = CreateBitmap((int)Math.Round(Math.Abs(width * sx)), (int)Math.Round(Math.Abs(height * sy)), Config.Argb8888);
            using (var canvas = new SKCanvas(result.Sk))
            using (SKImage image = SKImage.FromBitmap(source.Sk))
            {
                canvas.Translate(-Math.Min(0f, width * sx), -Math.Min(0f, height * sy));
                canvas.Scale(sx, sy);
                var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
                canvas.DrawImage(image, SKRect.Create(x, y, width, height), SKRect.Create(0, 0, width, height), sampling, null);
            }
            return result;
        }
    }
}
