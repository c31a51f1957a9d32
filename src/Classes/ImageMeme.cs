/*
 * Builds a captioned meme image and saves or uploads it. HandleImageResize sizes the canvas from
 * the original image plus the wrapped caption, and ResetMemeBitmap allocates a bitmap of that
 * size. DrawMemeCanvas then paints the caption above resizedImage, and DrawWatermark can overlay
 * alias text on the same canvas. MakeInstagramReady can pad the result to a square. The calls must
 * run in that order: the bitmap needs canvasSize, drawing needs memeBitmap, and the watermark
 * needs memeCanvas; resizedImage is not assigned here and must be set before drawing. Save writes
 * a JPEG and records lastSavedPath for UploadAsyncFromLastSaved, while UploadAsyncFromBitmap
 * compresses the bitmap in memory instead.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Diagnostics;

using Android.App;
using Android.Graphics;
using Android.Media;
using Android.Media.Effect;
using Android.Net;
using Android.OS;
using Android.Support.V4.Content;
using Android.Text;
using Android.Widget;

using Microsoft.WindowsAzure.Storage.Blob;
using Activity = Android.App.Activity;


namespace ModernMemeMaker.Classes
{
    public class ImageMeme
    {
        public Canvas memeCanvas;

        public string _caption;
        public Bitmap originalImage, memeBitmap, resizedImage;
        public float[] canvasSize;

        public Android.Net.Uri imageUri;
        public string savePath, croppedImagePath, lastSavedPath;

        public ImageMeme()
        {
            // The folder is created if missing so that FileStream in Save can create files in it.
            savePath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath + "/ModernMemeMaker";
            if (!Directory.Exists(savePath))
                Directory.CreateDirectory(savePath);
            // Named once per instance from the Stopwatch tick count.
            croppedImagePath = System.IO.Path.Combine(savePath, "cropped_" + Stopwatch.GetTimestamp().ToString() + ".jpg");
        }

        /// <summary>
        /// canvasSize is reset to zeros before the null check, so with no image it stays {0,0}.
        /// Example: a 500x496 image with a caption laid out 100 px tall gives 530x641.
        /// </summary>
        public Bitmap HandleImageResize(Typeface tf)
        {
            canvasSize = new float[2];
            if (originalImage == null)
                return null;

            // The extra 30 leaves a 15-pixel margin on each side of the image.
            canvasSize[0] = originalImage.Width + 30;
            TextPaint p = new TextPaint();
            p.TextSize = GetScaledFontSize(originalImage.Height);
            p.SetTypeface(tf);
            // Measured at the width DrawMemeCanvas wraps at, so both break the caption alike.
            StaticLayout lout = new StaticLayout(_caption, p, (int)canvasSize[0] - 15, Layout.Alignment.AlignNormal, GlobalValues.lineSpacing, 0.0f, false);
            // The caption keeps the height of its laid-out lines. The 45 is the 15-pixel margin
            // above the caption, between caption and image, and below the image.
            canvasSize[1] = originalImage.Height + lout.Height + 45;

            return originalImage;
        }

        public void DrawMemeCanvas(Typeface tf)
        {
            // Kept in a field so DrawWatermark draws onto the same bitmap; memeBitmap must already
            // be sized by ResetMemeBitmap.
            memeCanvas = new Canvas(memeBitmap);
            memeCanvas.DrawColor(Color.White);
            TextPaint p = new TextPaint();
            p.TextSize = GetScaledFontSize(originalImage.Height);
            p.SetTypeface(tf);
            p.AntiAlias = true;
            p.SubpixelText = true;
            // The wrap width, canvas width minus 15, is the one HandleImageResize measured at.
            StaticLayout lout = new StaticLayout(new Java.Lang.String(_caption), p, memeCanvas.Width - 15, Layout.Alignment.AlignNormal, GlobalValues.lineSpacing, 0.0f, false);
            // Save, Translate and Restore offset only the caption to (15,15), so the image is
            // drawn in untranslated coordinates.
            memeCanvas.Save();
            memeCanvas.Translate(15, 15);
            lout.Draw(memeCanvas);
            memeCanvas.Restore();

            // The image bottom sits 15 px above the canvas bottom. With height 641 and image 496,
            // y = 130, which is 15 + 100 of caption + 15.
            memeCanvas.DrawBitmap(resizedImage, 15, canvasSize[1] - resizedImage.Height - 15, null);
        }

        public void DrawWatermark(Typeface tf)
        {
            float xPos = 0, yPos = 0;

            TextPaint p = new TextPaint();
            // Unlike the caption, the watermark size is in raw pixels and is not scaled to the
            // image.
            p.TextSize = SettingsValues.pref_watermark_fontSize;
            p.SetTypeface(tf);
            p.AntiAlias = true;
            p.SubpixelText = true;
            p.Color = SettingsValues.watermarkColor;
            // Maps a percentage to alpha, for example 80 gives 204. It is set after Color because
            // setting the color also overwrites the alpha.
            p.Alpha = (int)((SettingsValues.pref_watermark_transparency / 100.0f) * 255.0f);

            // This left-aligned layout serves the two left positions; the right and center
            // branches replace it.
            StaticLayout lout = new StaticLayout(new Java.Lang.String(SettingsValues.pref_watermark_alias), p, memeCanvas.Width - 15, Layout.Alignment.AlignNormal, GlobalValues.lineSpacing, 0.0f, false);

            // The comparisons are case-sensitive; an unmatched location leaves the offset at (0,0)
            // with the left-aligned layout.
            if (SettingsValues.pref_watermark_location.Equals("Top left"))
            {
                xPos = 15;
                // The top positions align with the top edge of the image, not of the canvas.
                yPos = canvasSize[1] - resizedImage.Height - 15;
            }
            else if (SettingsValues.pref_watermark_location.Equals("Top right"))
            {
                // Opposite alignment within width minus 15, starting at x 0, ends the text 15 px
                // from the right edge.
                lout = new StaticLayout(new Java.Lang.String(SettingsValues.pref_watermark_alias), p, memeCanvas.Width - 15, Layout.Alignment.AlignOpposite, GlobalValues.lineSpacing, 0.0f, false);
                xPos = 0;
                yPos = canvasSize[1] - resizedImage.Height - 15;
            }
            else if (SettingsValues.pref_watermark_location.Equals("Bottom left"))
            {
                xPos = 15;
                // The font size in pixels is reserved above the bottom margin, for example 641 -
                // 15 - 10 = 616.
                yPos = canvasSize[1] - 15 - SettingsValues.pref_watermark_fontSize;
            }
            else if (SettingsValues.pref_watermark_location.Equals("Bottom right"))
            {
                lout = new StaticLayout(new Java.Lang.String(SettingsValues.pref_watermark_alias), p, memeCanvas.Width - 15, Layout.Alignment.AlignOpposite, GlobalValues.lineSpacing, 0.0f, false);
                xPos = 0;
                yPos = canvasSize[1] - 15 - SettingsValues.pref_watermark_fontSize;
            }
            else if (SettingsValues.pref_watermark_location.Equals("Center"))
            {
                // The layout spans the full width, and the text's top edge, not its middle, is
                // placed at half the canvas height.
                lout = new StaticLayout(new Java.Lang.String(SettingsValues.pref_watermark_alias), p, memeCanvas.Width, Layout.Alignment.AlignCenter, GlobalValues.lineSpacing, 0.0f, false);
                xPos = 0;
                yPos = canvasSize[1] / 2;
            }
            memeCanvas.Save();
            memeCanvas.Translate(xPos, yPos);
            lout.Draw(memeCanvas);
            memeCanvas.Restore();
        }

        /// <summary>
        /// Pads to a square on white with the meme centered, for example 530x641 becomes 641x641 at
        /// x offset (641-530)/2 = 55. Neither memeCanvas nor canvasSize is updated, so drawing
        /// afterwards still targets the old bitmap.
        /// </summary>
        public void MakeInstagramReady()
        {
            Bitmap squareBitmap;
            if (memeBitmap.Width > memeBitmap.Height)
            {
                squareBitmap = Bitmap.CreateBitmap(memeBitmap.Width, memeBitmap.Width, Bitmap.Config.Argb8888);
                Canvas squareCanvas = new Canvas(squareBitmap);
                squareCanvas.DrawColor(Color.White);
                squareCanvas.DrawBitmap(memeBitmap, (squareBitmap.Width - memeBitmap.Width) / 2, (squareBitmap.Height - memeBitmap.Height) / 2, null);
            }
            else if (memeBitmap.Height > memeBitmap.Width)
            {
                squareBitmap = Bitmap.CreateBitmap(memeBitmap.Height, memeBitmap.Height, Bitmap.Config.Argb8888);
                Canvas squareCanvas = new Canvas(squareBitmap);
                squareCanvas.DrawColor(Color.White);
                squareCanvas.DrawBitmap(memeBitmap, (squareBitmap.Width - memeBitmap.Width) / 2, (squareBitmap.Height - memeBitmap.Height) / 2, null);
            }
            else
            {
                // An already square bitmap is kept as the same object.
                squareBitmap = memeBitmap;
            }
            memeBitmap = squareBitmap;
        }

        public void ResetMemeBitmap()
        {
            // Truncates canvasSize to ints, so HandleImageResize must run first.
            memeBitmap = Bitmap.CreateBitmap((int)canvasSize[0], (int)canvasSize[1], Bitmap.Config.Argb8888);
        }

        public void Save()
        {
            // CreateNew throws if a file with this timestamp name already exists.
            string fileName = Stopwatch.GetTimestamp().ToString() + ".jpg";

            var memeSavePath = System.IO.Path.Combine(savePath, fileName);
            using (var dirStream = new FileStream(memeSavePath, FileMode.CreateNew))
            {
                memeBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, dirStream);
            }
            // The media scan lets gallery apps list the file, and lastSavedPath is recorded only
            // after the write completed.
            MediaScannerConnection.ScanFile(Application.Context, new string[] { memeSavePath }, null, null);
            lastSavedPath = memeSavePath;
        }

        public byte[] FileToByteArray(string imagePath)
        {
            return File.ReadAllBytes(imagePath);
        }

        /// <summary>
        /// Uploads the saved file to blob storage, then registers the returned URL as a community
        /// meme. Any exception, including from a null lastSavedPath when Save never ran, ends in
        /// the generic toast.
        /// </summary>
        public async Task UploadAsyncFromLastSaved(Activity ctx)
        {
            try
            {
                if (GlobalValues.loggedInUser.IsBanned())
                {
                    Toast.MakeText(ctx, "Banned", ToastLength.Short).Show();
                }
                else
                {
                    string imageUrl = await AzureStorage.UploadFileAsync(new MemoryStream(FileToByteArray(lastSavedPath)));
                    string result = await RestService.InsertCommunityMeme(new CommunityMeme(GlobalValues.loggedInUser.Id, GlobalValues.loggedInUser.Username, imageUrl));
                    Toast.MakeText(ctx, result, ToastLength.Short).Show();
                }
            }
            catch (Exception)
            {
                Toast.MakeText(ctx, "Error! Try using images that are stored locally!", ToastLength.Short).Show();
            }
        }

        public async Task UploadAsyncFromBitmap(Activity ctx)
        {
            try
            {
                if (GlobalValues.loggedInUser.IsBanned())
                {
                    Toast.MakeText(ctx, "Banned", ToastLength.Short).Show();
                }
                else
                {
                    // After Compress the stream sits at its end, so its bytes are copied into a
                    // fresh stream that is read from the start.
                    using (var ms = new MemoryStream())
                    {
                        memeBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                        string imageUrl = await AzureStorage.UploadFileAsync(new MemoryStream(ms.ToArray()));
                        string result = await RestService.InsertCommunityMeme(new CommunityMeme(GlobalValues.loggedInUser.Id, GlobalValues.loggedInUser.Username, imageUrl));
                        Toast.MakeText(ctx, result, ToastLength.Short).Show();
                    }
                }
            }
            catch (Exception)
            {
                Toast.MakeText(ctx, "Error! Try using images that are stored locally!", ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Scales against a 496-px reference height: fontSize 40 on a 992-px image gives 80.
        /// Integer division truncates, so a 100-px image gives 8.
        /// </summary>
        private int GetScaledFontSize(int imageHeight)
        {
            return (SettingsValues.fontSize * imageHeight) / 496;
        }
    }
}
