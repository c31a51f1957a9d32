/*
 * Drives the app through a Phone object by view ids and preference keys, checking what the
 * settings screen writes into the static SettingsValues and how a saved meme reaches the disk and
 * the gallery picker. Every test starts from OpenSettings, so each has its own phone and reaches
 * settings by the same route. Settings are asserted only after Back returns to the image meme
 * screen. Saving is checked end to end: a save before preview is refused, and one after preview
 * writes a single JPEG whose size matches the preview.
 */
using Android.Graphics;
using Android.Widget;
using ModernMemeMaker.Activities;
using ModernMemeMaker.Classes;
using StandIn;
using Xunit;

namespace ModernMemeMaker.Tests
{
    /// <summary>The settings screen (job 13) and the saved file (job 5), as a user reaches them.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Starts a new phone on the image meme screen and opens settings from the top menu's
        /// nav_settings entry. It fails at once if SettingsActivity is not on top, so later
        /// failures point at the settings themselves.
        /// </summary>
        static Phone OpenSettings()
        {
            var phone = AppPhone.New();
            phone.Launch("ImageMemeActivity");
            phone.Tap("topMenuButton");
            phone.Menu("nav_settings");
            Assert.IsType<SettingsActivity>(phone.Top);
            return phone;
        }

        [Fact]
        public void BackReadsTheChosenSettingsIntoTheNextMeme()
        {
            var phone = OpenSettings();
            phone.Set("pref_key_fontsize", "60");
            phone.Tap("pref_key_watermark");
            phone.Set("pref_key_alias", "memelord");
            phone.Set("pref_key_watermarklocation", "Bottom right");
            phone.Set("pref_key_watermarkfontsize", "20");
            phone.Set("pref_key_watermarkcolor", "White");
            phone.Set("pref_key_watermarktransparency", "150");
            phone.Tap("pref_key_image_instagramready");

            // The values are checked only after this Back, when ImageMemeActivity is on top again
            // and has read them.
            phone.Back();

            Assert.IsType<ImageMemeActivity>(phone.Top);
            Assert.Equal((60, true, "memelord", "Bottom right", 20), (SettingsValues.fontSize, SettingsValues.pref_watermark_enabled,
                SettingsValues.pref_watermark_alias, SettingsValues.pref_watermark_location, SettingsValues.pref_watermark_fontSize));
            Assert.Equal(Color.White, SettingsValues.watermarkColor);
            Assert.Equal(100, SettingsValues.pref_watermark_transparency);
            Assert.True(SettingsValues.pref_key_image_instagramready);
            phone.Tap("previewMemeButton");
            var preview = phone.Picture("mainImageView");
            // With instagram-ready turned on, the previewed picture must come out square.
            Assert.Equal(preview.Width, preview.Height);
        }

        [Fact]
        public void AlwaysUploadAndNeverAskClearEachOther()
        {
            var phone = OpenSettings();

            phone.Tap("pref_alwaysUpload");
            phone.Tap("pref_neverAskUpload");
            phone.Back();
            // Turning never-ask on after always-upload leaves only never-ask set. The second pass
            // below turns always-upload on and expects never-ask to be cleared, so the two
            // switches exclude each other in either order.
            Assert.Equal((true, false), (SettingsValues.pref_neverAskUpload, SettingsValues.pref_alwaysUpload));

            phone.Tap("topMenuButton");
            phone.Menu("nav_settings");
            phone.Tap("pref_alwaysUpload");
            phone.Back();
            Assert.Equal((false, true), (SettingsValues.pref_neverAskUpload, SettingsValues.pref_alwaysUpload));
        }

        [Fact]
        public void ThePrivacyPolicyOpensTheBrowser()
        {
            var phone = OpenSettings();

            phone.Tap("pref_key_privacyPolicyButton");

            Assert.Contains(phone.Log, l => l.StartsWith("intent act=android.intent.action.VIEW dat=https://"));
        }

        [Fact]
        public void SaveWritesAJpegThatTheGallerySourceLists()
        {
            var phone = OpenSettings();
            // Never-ask is switched on before saving. UploadTests' SavedMemeAsking leaves it off
            // and expects the upload question after the save.
            phone.Tap("pref_neverAskUpload");
            phone.Back();
            phone.Type("captionEditText", "Saved meme");
            phone.Tap("saveMemeButton");
            // This first save is refused with a toast, and Assert.Single below shows it wrote no
            // file.
            Assert.Contains("toast: Preview before saving!", phone.Log);

            phone.Tap("previewMemeButton");
            phone.Tap("saveMemeButton");

            Assert.Contains("toast: Meme saved!", phone.Log);
            var saved = Directory.GetFiles(Path.Combine(phone.SdCard, "Pictures", "ModernMemeMaker"), "*.jpg");
            var file = Assert.Single(saved);
            var preview = phone.Picture("mainImageView");
            var decoded = BitmapFactory.DecodeFile(file);
            Assert.Equal((preview.Width, preview.Height), (decoded.Width, decoded.Height));
            phone.Launch("NewSelectImageActivity");
            phone.Select("imageOriginSpinner", 1);
            // Source 1 of the picker lists exactly the one saved file, and its preview has the
            // decoded file's size.
            Assert.Equal(1, phone.Find<GridView>("imageSelectionGridView").Adapter.Count);
            Assert.Equal((decoded.Width, decoded.Height), (phone.Picture("imagePreviewImageView").Width, phone.Picture("imagePreviewImageView").Height));
        }
    }
}
