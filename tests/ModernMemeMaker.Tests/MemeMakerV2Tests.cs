/*
 * Walks the version 2 flow: NewSelectImageActivity picks a picture from the built-in memes or the
 * phone, NewCropImageActivity crops it, NewCaptionImageActivity captions and previews it, and
 * NewMemeFinishedActivity saves and shares it. Tests move between screens by tapping Next views
 * and follow the picture by checking the size each later screen shows. In the spinner, position 0
 * is the built-in memes, 1 is the phone's pictures and 2 browses with the system picker.
 */
using Android.Widget;
using ModernMemeMaker.Activities;
using Xunit;

namespace ModernMemeMaker.Tests
{
    /// <summary>Jobs 8 to 12: the version 2 screens from the picture to the finished meme.</summary>
    public class MemeMakerV2Tests
    {
        [Fact]
        public void TheGallerySourceListsPhonePicturesNewestFirstAndNextGoesToTheCropper()
        {
            var phone = AppPhone.New();
            phone.PutPicture("old.jpg", 300, 200);
            phone.PutPicture("new.jpg", 200, 300);
            phone.Launch("NewSelectImageActivity");

            phone.Select("imageOriginSpinner", 1);

            // Grid items read '2' then '1', with the newer picture first, and the preview starts
            // on it: new.jpg at 200 × 300.
            Assert.Equal(new[] { "2", "1" }, Enumerable.Range(0, 2).Select(i => phone.Find<GridView>("imageSelectionGridView").Adapter.GetItem(i).ToString()));
            Assert.Equal((200, 300), phone.Picture("imagePreviewImageView").Size());
            // The search button is absent for phone pictures.
            Assert.Null(phone.Find("searchButton"));
            phone.Item("imageSelectionGridView", 1);
            Assert.Equal((300, 200), phone.Picture("imagePreviewImageView").Size());
            phone.Tap("NextTextView");
            Assert.IsType<NewCropImageActivity>(phone.Top);
        }

        [Fact]
        public void BrowseGalleryOpensThePickerAndTheSpinnerReturnsToThePreviousSource()
        {
            var phone = AppPhone.New();
            phone.PutPicture("mine.jpg", 300, 200);
            phone.Launch("NewSelectImageActivity");
            phone.Select("imageOriginSpinner", 1);

            // Choosing browse opens the picker and sets the spinner back to the phone source, with
            // its grid unchanged.
            phone.Select("imageOriginSpinner", 2);

            Assert.Contains("== picker", phone.Screen());
            Assert.Equal(1, phone.Find<Spinner>("imageOriginSpinner").SelectedItemPosition);
            Assert.Equal(1, phone.Find<GridView>("imageSelectionGridView").Adapter.Count);
            phone.Pick("Pictures/mine.jpg");
            Assert.IsType<NewCropImageActivity>(phone.Top);
            // The picked file, not a grid item, reaches the crop screen.
            Assert.Contains("picture 300x200", phone.Screen());
        }

        [Fact]
        public void SearchFiltersOurMemesAndBackClosesTheSearchFirst()
        {
            var phone = AppPhone.New();
            phone.Launch("NewSelectImageActivity");
            phone.Tap("searchButton");

            phone.Type("searchEditText", "kid");
            // Search matches 'kid' to one meme and lists it by its file name.
            Assert.Equal("Success Kid.jpg", phone.Find<GridView>("imageSelectionGridView").Adapter.GetItem(0).ToString());
            Assert.Equal(1, phone.Find<GridView>("imageSelectionGridView").Adapter.Count);
            phone.Item("imageSelectionGridView", 0);
            // The first Back closes the search and restores the spinner rather than leaving the
            // screen.
            phone.Back();

            Assert.IsType<NewSelectImageActivity>(phone.Top);
            Assert.Null(phone.Find("searchEditText"));
            Assert.NotNull(phone.Find("imageOriginSpinner"));
            phone.Tap("NextTextView");
            Assert.IsType<NewCaptionImageActivity>(phone.Top);
            // The tapped search result is what reaches the caption screen.
            Assert.Equal((500, 400), phone.Picture("CaptionImage_MemePreview").Size());
        }

        [Fact]
        public void TheCropWindowIsWhatTheCaptionScreenGets()
        {
            var phone = AppPhone.New();
            phone.PutPicture("mine.jpg", 600, 400);
            phone.Launch("NewSelectImageActivity");
            phone.Select("imageOriginSpinner", 1);
            phone.Tap("NextTextView");

            phone.Crop(50, 20, 300, 250);
            phone.Tap("nextText");

            Assert.IsType<NewCaptionImageActivity>(phone.Top);
            // The crop window's size, 300 × 250, becomes the caption screen's picture size instead
            // of the original 600 × 400.
            Assert.Equal((300, 250), phone.Picture("CaptionImage_MemePreview").Size());
        }

        [Fact]
        public void APictureChosenAnewReachesTheRunningCropScreen()
        {
            var phone = AppPhone.New();
            phone.PutPicture("first.jpg", 300, 200);
            phone.PutPicture("second.jpg", 200, 300);
            phone.Launch("NewSelectImageActivity");
            phone.Select("imageOriginSpinner", 1);
            phone.Tap("NextTextView");
            // Leaves the crop screen to start a new meme while that screen stays running.
            phone.Tap("homeButton");
            phone.Tap("newMemeButton");
            phone.Select("imageOriginSpinner", 1);
            // Pictures are listed newest first, so item 1 is first.jpg at 300 × 200.
            phone.Item("imageSelectionGridView", 1);

            phone.Tap("NextTextView");

            Assert.IsType<NewCropImageActivity>(phone.Top);
            // The crop screen shows the new choice, not second.jpg from its first visit.
            Assert.Contains("cropImageView (CropImageView) picture 300x200", phone.Screen());
        }

        [Fact]
        public void ACaptionScreenWhosePictureIsGoneSaysSoAndCloses()
        {
            var phone = AppPhone.New();
            phone.Launch("NewSelectImageActivity");
            // Opens the caption screen as if it came from the crop, pointing at a file that does
            // not exist.
            var intent = new Android.Content.Intent(phone.Top, typeof(NewCaptionImageActivity));
            intent.PutExtra("isFromCrop", true);
            intent.PutExtra("tempImagePath", Path.Combine(phone.Root, "gone.jpg"));

            phone.Do(() => phone.Top.StartActivity(intent));

            Assert.Contains("toast: Something went wrong!", phone.Log);
            // The caption screen closes back to the select screen without a crash.
            Assert.IsType<NewSelectImageActivity>(phone.Top);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void ACroppedPictureOver1024IsShrunkToFit()
        {
            var phone = AppPhone.New();
            phone.PutPicture("big.jpg", 1500, 2000);
            phone.Launch("NewSelectImageActivity");
            phone.Select("imageOriginSpinner", 1);
            phone.Tap("NextTextView");

            phone.Tap("nextText");

            // The longer side, 2000, drops to 1024, a factor of 0.512, and 1500 × 0.512 = 768.
            Assert.Equal((768, 1024), phone.Picture("CaptionImage_MemePreview").Size());
        }

        [Fact]
        public void PreviewDrawsTheCaptionAndNextShowsTheInterstitialOnlyTheFirstTimeWithin30Seconds()
        {
            var phone = AppPhone.New();
            phone.Launch("NewSelectImageActivity");
            phone.Tap("NextTextView");
            phone.Type("CaptionImage_CaptionEditText", "Top text");
            phone.Tap("CaptionImage_PreviewMemeTextView");
            // One line of the 40 px font takes 40 × 1.15 (the font's line) × 1.03 (lineSpacing), 48 px.
            Assert.Equal((430, 500 + 48 + 45), phone.Picture("CaptionImage_MemePreview").Size());

            phone.Tap("CaptionImage_NextTextView");
            Assert.IsType<NewMemeFinishedActivity>(phone.Top);
            // The first Next shows an interstitial.
            Assert.Single(phone.Log, l => l.StartsWith("ad: interstitial"));
            phone.Back();
            phone.Tap("CaptionImage_NextTextView");
            // A second Next within 30 seconds shows none.
            Assert.Single(phone.Log, l => l.StartsWith("ad: interstitial"));

            phone.Back();
            // Moving the last ad time 31 seconds back makes the next Next show an ad again.
            GlobalValues.lastInterstitialShown = DateTime.Now.AddSeconds(-31);
            phone.Tap("CaptionImage_NextTextView");
            Assert.Equal(2, phone.Log.Count(l => l.StartsWith("ad: interstitial")));
            Assert.IsType<NewMemeFinishedActivity>(phone.Top);
        }

        [Fact]
        public void TheFinishedMemeSavesSharesAndDoneReturnsToTheStart()
        {
            var phone = AppPhone.New();
            phone.Launch("NewSelectImageActivity");
            phone.Tap("NextTextView");
            phone.Tap("CaptionImage_NextTextView");

            // Saving shows a toast and then asks about uploading to Community Memes.
            phone.Tap("MemeFinished_SaveTextView");
            Assert.Contains("toast: Meme saved!", phone.Log);
            Assert.Contains("Upload to Community Memes?", phone.Screen());
            phone.Button("No");
            // Declining leaves exactly one saved jpg.
            Assert.Single(Directory.GetFiles(Path.Combine(phone.SdCard, "Pictures", "ModernMemeMaker"), "*.jpg"));
            phone.Tap("MemeFinished_ShareTextView");
            // Sharing sends the cached tempImage.jpg through the file provider as image/jpeg, not
            // the saved file.
            Assert.Contains(phone.Log, l => l.StartsWith("intent chooser \"Share meme via\" act=android.intent.action.SEND type=image/jpeg")
                && l.EndsWith("STREAM=content://" + phone.PackageName + ".fileprovider/cache/tempImage.jpg"));
            // Done finishes both the finished and caption screens and returns to the select
            // screen.
            phone.Tap("MemeFinished_DoneTextView");

            Assert.IsType<NewSelectImageActivity>(phone.Top);
            Assert.Contains("finish NewMemeFinishedActivity", phone.Log);
            Assert.Contains("finish NewCaptionImageActivity", phone.Log);
        }

        [Fact]
        public void ASaveOfTheFinishedMemeThatTheStorageRefusesClosesItsDialog()
        {
            var phone = AppPhone.New();
            phone.Launch("NewSelectImageActivity");
            phone.Tap("NextTextView");
            phone.Tap("CaptionImage_NextTextView");
            // Writes are refused only once the finished screen is open.
            phone.RefusePictureWrites();

            phone.Tap("MemeFinished_SaveTextView");

            // This screen's error toast reads 'Problem saving meme!' without 'the'.
            Assert.Contains(phone.Log, l => l.StartsWith("toast: Problem saving meme! "));
            Assert.DoesNotContain("Saving...", phone.Screen());
        }

        [Fact]
        public void TheBottomBarsOpenTheCommunityTheProfileAndANewMeme()
        {
            var phone = AppPhone.New();
            phone.Launch("NewSelectImageActivity");

            // The profile, toolbar home and new meme buttons each switch screens, and the caption
            // screen's toolbar also reaches the profile.
            phone.Tap("userProfileButton");
            Assert.IsType<NewUserProfileActivity>(phone.Top);
            phone.Tap("NavToolbar_HomeButton");
            Assert.IsType<NewCommunityMemesActivity>(phone.Top);
            phone.Tap("newMemeButton");
            Assert.IsType<NewSelectImageActivity>(phone.Top);
            phone.Tap("NextTextView");
            phone.Tap("NavToolbar_UserProfileButton");
            Assert.IsType<NewUserProfileActivity>(phone.Top);
        }
    }
}
