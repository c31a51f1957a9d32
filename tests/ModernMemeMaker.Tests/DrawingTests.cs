/*
 * Checks ImageMeme's drawing by reading back pixel colours: a solid red picture is captioned on a
 * white canvas, watermarked and padded to a square. The helpers build a meme from a red bitmap and
 * run the resize, reset and draw steps in that order, each with the Helvetica font from the app's
 * assets. Font size and watermark options are static SettingsValues that each test sets after
 * AppPhone.New().
 */
using Android.App;
using Android.Graphics;
using ModernMemeMaker.Classes;
using Xunit;

namespace ModernMemeMaker.Tests
{
    /// <summary>The meme's drawing (job 4) in ImageMeme, with the app's font.</summary>
    public class DrawingTests
    {
        /// <summary>
        /// Loaded anew from the app's assets on every call.
        /// </summary>
        static Typeface Font() => Typeface.CreateFromAsset(Application.Context.Assets, "Helvetica.otf");

        static ImageMeme Meme(int width, int height, string caption)
        {
            // Filled with red so every pixel of the picture can be told apart from the white
            // canvas around it.
            var picture = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            new Canvas(picture).DrawColor(Color.Red);
            return new ImageMeme { originalImage = picture, _caption = caption };
        }

        static void Draw(ImageMeme meme)
        {
            // The resized picture is stored on the meme before the bitmap is reset and the canvas
            // drawn, the order these tests follow.
            meme.resizedImage = meme.HandleImageResize(Font());
            meme.ResetMemeBitmap();
            meme.DrawMemeCanvas(Font());
        }

        [Fact]
        public void TheCanvasHoldsTheWrappedCaptionAboveThePictureWithMargins()
        {
            AppPhone.New();
            SettingsValues.fontSize = 40;
            var meme = Meme(400, 400, "When the code compiles on the first try and you do not trust it at all");

            Draw(meme);

            // 40 * 400 / 496 = 32 px font, a line of 32 × 1.15 × 1.03 px; this caption takes three
            // lines at 415 px, 114 px.
            Assert.Equal(new[] { 430f, 400 + 114 + 45 }, meme.canvasSize);
            // Rows trace as a 15 px margin, the 114 px caption, a 15 px gap, the 400 px picture
            // and a 15 px margin, 559 in all; columns as 15 + 400 + 15 = 430.
            Assert.Equal((430, 559), (meme.memeBitmap.Width, meme.memeBitmap.Height));
            var pixels = meme.memeBitmap.Sk;
            Assert.Equal(SkiaSharp.SKColors.White, pixels.GetPixel(5, 5));
            // Row 559 − 15 − 400 = 144 is the picture's first row, and column 15 is its first
            // column.
            Assert.Equal(SkiaSharp.SKColors.Red, pixels.GetPixel(15, 559 - 15 - 400));
            // Column 414 and row 543 are the picture's last, 15 + 400 − 1 and 144 + 400 − 1; (420,
            // 548) falls in the right and bottom margins.
            Assert.Equal(SkiaSharp.SKColors.Red, pixels.GetPixel(414, 543));
            Assert.Equal(SkiaSharp.SKColors.White, pixels.GetPixel(420, 548));
            // Row 30 lies inside the caption band, which runs from row 15 to row 128.
            Assert.True(Enumerable.Range(15, 200).Any(x => pixels.GetPixel(x, 30) != SkiaSharp.SKColors.White), "the caption is drawn");
        }

        [Fact]
        public void ThePreviewKeepsRoomForEveryLineOfTheCaptionAsDrawn()
        {
            var phone = AppPhone.New();
            phone.PutPicture("mine.jpg", 400, 400);
            phone.Launch("ImageMemeActivity");
            phone.Tap("selectImageButton");
            phone.Pick("Pictures/mine.jpg");

            phone.Type("captionEditText", "One does not simply walk into");
            phone.Tap("previewMemeButton");

            // Two lines at 415 px (one at 430), 76 px.
            var pixels = phone.Picture("mainImageView").Sk;
            Assert.Equal((430, 400 + 76 + 45), (pixels.Width, pixels.Height));
            // Same layout with a 76 px caption: the height is 521, so the picture starts at row
            // 106, and rows 91 to 105 are the white gap checked next.
            int pictureTop = pixels.Height - 15 - 400;
            Assert.All(from y in Enumerable.Range(pictureTop - 15, 15) from x in Enumerable.Range(0, 430) select pixels.GetPixel(x, y),
                c => Assert.Equal(SkiaSharp.SKColors.White, c));
            // "into", the second line, shows above that margin.
            Assert.Contains(from y in Enumerable.Range(pictureTop - 45, 30) from x in Enumerable.Range(15, 100) select pixels.GetPixel(x, y),
                c => c != SkiaSharp.SKColors.White);
        }

        [Fact]
        public void TheTopLeftWatermarkSitsAtThePicturesTopEdge()
        {
            AppPhone.New();
            SettingsValues.fontSize = 40;
            SettingsValues.pref_watermark_alias = "memelord";
            SettingsValues.pref_watermark_location = "Top left";
            SettingsValues.pref_watermark_fontSize = 30;
            SettingsValues.watermarkColor = Color.White;
            SettingsValues.pref_watermark_transparency = 100;
            var meme = Meme(400, 300, "Hi");
            Draw(meme);
            // Copied before the watermark is drawn, so the comparison below finds only the
            // watermark's pixels.
            var before = meme.memeBitmap.Sk.Copy();

            meme.DrawWatermark(Font());

            var after = meme.memeBitmap.Sk;
            var changed = (from y in Enumerable.Range(0, after.Height) from x in Enumerable.Range(0, after.Width)
                           where after.GetPixel(x, y) != before.GetPixel(x, y) select (x, y)).ToList();
            Assert.NotEmpty(changed);
            // The picture's top row on the canvas, counted up from the bottom through its 300 rows
            // and the 15 px bottom margin.
            int pictureTop = (int)meme.canvasSize[1] - 300 - 15;
            Assert.InRange(changed.Min(p => p.y), pictureTop, pictureTop + 30);
            Assert.InRange(changed.Max(p => p.y), pictureTop, pictureTop + 45);
            // The watermark starts within 10 px of the picture's left edge at column 15.
            Assert.InRange(changed.Min(p => p.x), 15, 25);
            Assert.True(changed.Max(p => p.x) < 200);
        }

        [Fact]
        public void InstagramReadyPadsTheShortSideWithWhiteAndCentresTheMeme()
        {
            AppPhone.New();
            // At 530 × 509, the short side needs 21 rows of padding.
            var meme = new ImageMeme { memeBitmap = Bitmap.CreateBitmap(530, 509, Bitmap.Config.Argb8888) };
            new Canvas(meme.memeBitmap).DrawColor(Color.Red);

            meme.MakeInstagramReady();

            var square = meme.memeBitmap.Sk;
            Assert.Equal((530, 530), (square.Width, square.Height));
            // Rows 0 to 9 are white padding, rows 10 to 518 are the red meme (10 + 509 − 1), and
            // white padding resumes below.
            Assert.Equal(SkiaSharp.SKColors.White, square.GetPixel(265, 9));
            Assert.Equal(SkiaSharp.SKColors.Red, square.GetPixel(265, 10));
            Assert.Equal(SkiaSharp.SKColors.Red, square.GetPixel(265, 518));
            Assert.Equal(SkiaSharp.SKColors.White, square.GetPixel(265, 520));
        }
    }
}
