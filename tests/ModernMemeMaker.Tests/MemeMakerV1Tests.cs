/*
 * Drives ImageMemeActivity through a simulated phone: permissions, the built-in gallery list,
 * random and picked pictures, preview counting for ads, saving, sharing and the top menu. Each
 * test starts from AppPhone.New(), taps views by their id names, and checks the top activity, the
 * visible screen text and the phone's log of toasts, intents and ads. Only the ad test reopens the
 * app on the same root with AppPhone.On, so preferences written by the first launch carry over.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using ModernMemeMaker.Activities;
using Xunit;

namespace ModernMemeMaker.Tests
{
    /// <summary>Jobs 1 to 7: ImageMemeActivity with its gallery, picker, preview, share and menu.</summary>
    public class MemeMakerV1Tests
    {
        [Fact]
        public void DeniedPermissionsShowTheDialogWhoseOkClosesTheScreen()
        {
            var phone = AppPhone.New();
            phone.GrantPermissions = false;

            phone.Launch("ImageMemeActivity");
            Assert.Contains("App can't start without permissions! :(", phone.Screen());

            phone.Button("OK");

            // OK on the permission dialog finishes the activity and leaves no screen on top.
            Assert.Null(phone.Top);
        }

        [Fact]
        public void TheGalleryFiltersByUpperCasedNameAndATappedRowBecomesTheMeme()
        {
            var phone = AppPhone.New();
            phone.Launch("ImageMemeActivity");
            phone.Tap("button11");
            // Names are listed uppercased and without their file extension, in this order.
            Assert.Equal(new[] { "BAD LUCK BRIAN", "DISTRACTED BOYFRIEND", "DOGE", "GRUMPY CAT", "PHILOSORAPTOR", "SUCCESS KID" }, phone.Rows("listView1"));

            phone.Type("editText1", " o ");
            // The filter ignores the surrounding spaces: ' o ' keeps the three names containing O,
            // including DOGE, which has no space in it.
            Assert.Equal(new[] { "DISTRACTED BOYFRIEND", "DOGE", "PHILOSORAPTOR" }, phone.Rows("listView1"));
            phone.Type("editText1", "jpg");
            // No listed name holds the extension, so 'jpg' matches nothing.
            Assert.Empty(phone.Rows("listView1"));
            phone.Type("editText1", "grumpy");
            // The only row left is Grumpy Cat; tapping it sets its 600 × 450 picture and closes
            // the gallery.
            phone.Item("listView1", 0);

            Assert.Equal((600, 450), phone.Picture("mainImageView").Size());
            Assert.Null(phone.Find("memeGalleryLayout"));
            phone.Tap("button11");
            // Reopening the gallery shows all six names again, so the earlier filter does not
            // persist.
            Assert.Equal(6, phone.Rows("listView1").Count);
            phone.Back();
            // Back with the gallery open closes only the gallery, not the activity.
            Assert.Null(phone.Find("memeGalleryLayout"));
            Assert.IsType<ImageMemeActivity>(phone.Top);
        }

        [Fact]
        public void RandomizePicksABuiltInMeme()
        {
            var phone = AppPhone.New();
            phone.Launch("ImageMemeActivity");
            // Clearing the view first means any picture found after the tap came from randomizing.
            phone.Do(() => ((ImageMemeActivity)phone.Top)._imageView.SetImageBitmap(null));

            phone.Tap("randomizeButton");

            // The sizes of the six built-in memes.
            var sizes = new[] { (400, 500), (800, 533), (480, 480), (600, 450), (450, 450), (500, 400) };
            Assert.Contains(phone.Picture("mainImageView").Size(), sizes);
        }

        [Fact]
        public void APickedPictureGoesThroughTheCropperToTheScreen()
        {
            var phone = AppPhone.New();
            phone.PutPicture("mine.jpg", 640, 360);
            phone.Launch("ImageMemeActivity");

            phone.Tap("selectImageButton");
            phone.Pick("Pictures/mine.jpg");

            // The picked file passes through a crop step, and the picture comes back at its full
            // 640 × 360.
            Assert.Contains(phone.Log, l => l.StartsWith("start CropImage"));
            Assert.Equal((640, 360), phone.Picture("mainImageView").Size());
            Assert.IsType<ImageMemeActivity>(phone.Top);
        }

        [Theory]
        [InlineData("content://com.android.providers.media.documents/document/image%3A99")]
        [InlineData("content://com.android.providers.downloads.documents/document/msf%3A24")]
        public void APictureWithNoLocalPathGivesTheToast(string uri)
        {
            var phone = AppPhone.New();
            phone.Launch("ImageMemeActivity");
            var data = new Intent { Data = Android.Net.Uri.Parse(uri) };

            // Hands the activity a picker result directly, as if the chosen document had no path
            // on the device.
            phone.Do(() => phone.Top.PerformActivityResult(1000, Result.Ok, data));

            Assert.Contains("toast: Error! Try using images that are stored locally!", phone.Log);
            Assert.DoesNotContain(phone.Log, l => l.StartsWith("start CropImage"));
        }

        [Fact]
        public void EverySixthPreviewShowsAnInterstitialCountingAcrossStarts()
        {
            var phone = AppPhone.New();
            phone.Launch("ImageMemeActivity");
            for (int i = 0; i < 4; i++)
                phone.Tap("previewMemeButton");
            // Each preview adds one to memesCreated in the 'user' preferences.
            Assert.Equal(4, phone.Top.GetSharedPreferences("user", FileCreationMode.Private).GetInt("memesCreated", 0));

            // A new phone on the same root keeps those preferences, so the count goes on from 4.
            phone = AppPhone.On(phone.Root);
            phone.Launch("ImageMemeActivity");
            phone.Tap("previewMemeButton");
            // The fifth preview shows no ad.
            Assert.DoesNotContain(phone.Log, l => l.StartsWith("ad: interstitial"));
            phone.Do(() => ((ImageMemeActivity)phone.Top)._imageView.SetImageBitmap(null));
            phone.Tap("previewMemeButton");

            // The sixth preview shows and closes an interstitial, still leaves a picture on screen
            // and resets the count to 0.
            Assert.Contains("ad: interstitial shown and closed", phone.Log);
            Assert.NotNull(phone.Picture("mainImageView"));
            Assert.Equal(0, phone.Top.GetSharedPreferences("user", FileCreationMode.Private).GetInt("memesCreated", -1));
        }

        [Fact]
        public void EachNewPictureDropsThePreviewSoSaveAsksForAPreviewOfIt()
        {
            var phone = AppPhone.New();
            phone.PutPicture("mine.jpg", 640, 360);
            phone.Launch("ImageMemeActivity");
            var newPictures = new Action[]
            {
                () => { phone.Tap("button11"); phone.Item("listView1", 0); },
                () => phone.Tap("randomizeButton"),
                () => { phone.Tap("selectImageButton"); phone.Pick("Pictures/mine.jpg"); },
            };

            foreach (var newPicture in newPictures)
            {
                // Each round previews first and then changes the picture one way, so a save right
                // after must be refused with the preview toast.
                phone.Tap("previewMemeButton");
                newPicture();
                phone.Tap("saveMemeButton");
                Assert.Equal("toast: Preview before saving!", phone.Log.Last());
            }
            // None of the three saves went through.
            Assert.DoesNotContain("toast: Meme saved!", phone.Log);
        }

        [Fact]
        public void ASaveThatTheStorageRefusesClosesItsDialogAndSaysSo()
        {
            var phone = AppPhone.New();
            phone.Launch("ImageMemeActivity");
            // Storage refuses picture writes before the save is tried.
            phone.RefusePictureWrites();
            phone.Tap("previewMemeButton");

            phone.Tap("saveMemeButton");

            Assert.Contains(phone.Log, l => l.StartsWith("toast: Problem saving the meme! "));
            // After the failure, neither the progress dialog nor the upload question is left on
            // screen.
            Assert.DoesNotContain("Saving...", phone.Screen());
            Assert.DoesNotContain("Upload to Community Memes?", phone.Screen());
        }

        [Fact]
        public void ShareAsksForASaveFirstThenSharesTheSavedFile()
        {
            var phone = AppPhone.New();
            phone.Launch("ImageMemeActivity");
            phone.Tap("shareMemeButton");
            // Nothing has been saved yet, so sharing only shows this notice.
            Assert.Contains("Please save a meme before sharing it.", phone.Screen());
            phone.Button("OK");

            phone.Tap("previewMemeButton");
            phone.Tap("saveMemeButton");
            // Declining the upload closes the dialog and keeps the saved file.
            phone.Button("No");
            phone.Tap("shareMemeButton");

            // Exactly one jpg exists in the app's picture folder, and its name ends the shared
            // content URI served through the app's file provider.
            var saved = Path.GetFileName(Directory.GetFiles(Path.Combine(phone.SdCard, "Pictures", "ModernMemeMaker"), "*.jpg").Single());
            Assert.Contains(phone.Log, l => l.StartsWith("intent chooser \"Share meme via\" act=android.intent.action.SEND type=image/*")
                && l.EndsWith("STREAM=content://" + phone.PackageName + ".fileprovider/external_files/Pictures/ModernMemeMaker/" + saved));
        }

        [Fact]
        public void TheTopMenuOpensTheCommunityTheProfileAndTheStorePage()
        {
            var phone = AppPhone.New();
            phone.Launch("ImageMemeActivity");

            phone.Tap("topMenuButton");
            phone.Menu("nav_bigbang");
            // nav_bigbang opens the app's own store page, built from its package name.
            Assert.Contains(phone.Log, l => l == "intent act=android.intent.action.VIEW dat=http://play.google.com/store/apps/details?id=" + phone.PackageName);
            phone.Tap("topMenuButton");
            phone.Menu("nav_account");
            Assert.IsType<UserProfileActivity>(phone.Top);
            phone.Back();
            phone.Tap("topMenuButton");
            phone.Menu("nav_best");

            Assert.IsType<CommunityMemesActivity>(phone.Top);
            // nav_best passes 'best' as the memes mode to the community screen.
            Assert.Equal("best", phone.Top.Intent.GetStringExtra("EXTRA_MEMES_MODE"));
        }
    }
}
