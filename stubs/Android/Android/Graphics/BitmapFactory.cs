// Stand-in of Android's graphics for the phone stand-in, drawing with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>Decodes JPEG, PNG, GIF, WebP and BMP; gives null for anything it cannot read, as Android.</summary>
    public static class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeFile(string path)
        {
            if (path == null || !File.Exists(path))
                return null;
            try
            {
                return Decode(File.ReadAllBytes(path), null);
            }
            catch (IOException)
            {
                return null;
            }
        }

        public static Bitmap DecodeStream(Stream s)
        {
            return DecodeStream(s, null, null);
        }

        /// <summary>
        /// outPadding is ignored here; Android fills it with a nine-patch image's padding.
        /// </summary>
        public static Bitmap DecodeStream(Stream s, Rect outPadding, Options opts)
        {
            if (s == null)
                return null;
            var ms = new MemoryStream();
            s.CopyTo(ms);
            return Decode(ms.ToArray(), opts);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (offset < 0 || length < 0 || data.Length < offset + length)
                throw new IndexOutOfRangeException();
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            return Decode(bytes, null);
        }

        static Bitmap Decode(byte[] bytes, Options opts)
        {
            if (opts != null)
            {
                opts.OutWidth = -1;
                opts.OutHeight = -1;
            }
            using (SKCodec codec = SKCodec.Create(new MemoryStream(bytes)))
            {
                if (codec == null)
                    return null;
                // Android rounds the sample size down to a power of 2; JPEG sizes round up, others down.
                int sample = 1;
                while (opts != null && sample * 2 <= opts.InSampleSize)
                    sample *= 2;
                int w = codec.Info.Width, h = codec.Info.Height;
                bool jpeg = codec.EncodedFormat == SKEncodedImageFormat.Jpeg;
                int sw = Math.Max(1, jpeg ? (w + sample - 1) / sample : w / sample);
                int sh = Math.Max(1, jpeg ? (h + sample - 1) / sample : h / sample);
                if (opts != null)
                {
                    opts.OutWidth = sw;
                    opts.OutHeight = sh;
                    if (opts.InJustDecodeBounds)
                        return null;
                }
                var full = new SKBitmap(new SKImageInfo(w, h));
                SKCodecResult r = codec.GetPixels(full.Info, full.GetPixels());
                if (r != SKCodecResult.Success && r != SKCodecResult.IncompleteInput)
                {
                    full.Dispose();
                    if (opts != null)
                    {
                        opts.OutWidth = -1;
                        opts.OutHeight = -1;
                    }
                    return null;
                }
                if (sample == 1)
                    return new Bitmap(full);
                var small = new SKBitmap(new SKImageInfo(sw, sh));
                full.ScalePixels(small, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
                full.Dispose();
                return new Bitmap(small);
            }
        }
    }
}
