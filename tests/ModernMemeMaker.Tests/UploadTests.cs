/*
 * Tests the upload paths against running services. Each test drives a phone until an upload should
 * happen, finds the result through RestService and, where content matters, fetches the stored file
 * back from AzureStorage. Saved memes reach the upload question through SavedMemeAsking: Yes logs
 * in before uploading or stops a banned user, and No just closes the question. Always-upload skips
 * the question, and the community menu uploads a picked picture after shrinking it.
 */
using Android.Graphics;
using ModernMemeMaker.Classes;
using StandIn;
using Xunit;

namespace ModernMemeMaker.Tests
{
    /// <summary>Jobs 19 and 20: uploads into blob storage and the API, from a saved meme and from a
    /// picked picture. Runs with the services up (stubs/with-services).</summary>
    public class UploadTests
    {
        /// <summary>
        /// Reads the first 100 new community memes from offset 0 and returns the first one owned by
        /// the given user. If none of those belongs to that user, it returns null, which the banned
        /// test relies on.
        /// </summary>
        static async Task<CommunityMeme> NewestOf(string owner) =>
            (await RestService.GetNewCommunityMemes(0, 100)).FirstOrDefault(m => m.OwnerUsername == owner);

        /// <summary>
        /// Previews before saving because a save without a preview only shows a toast. It then
        /// asserts that the upload question is on screen.
        /// </summary>
        static Phone SavedMemeAsking()
        {
            var phone = AppPhone.New();
            phone.Launch("ImageMemeActivity");
            phone.Tap("previewMemeButton");
            phone.Tap("saveMemeButton");
            Assert.Contains("Upload to Community Memes?", phone.Screen());
            return phone;
        }

        [Fact]
        public async Task YesAfterSavingLogsInThenUploadsTheSavedFile()
        {
            var phone = SavedMemeAsking();
            var name = AccountTests.NewName();

            phone.Button("Yes");
            phone.Type("edit_username", name);
            phone.Type("edit_password", "secret");
            phone.Tap("bt_login");

            Assert.Contains("toast: Meme uploaded", phone.Log);
            var meme = await NewestOf(name);
            Assert.NotNull(meme);
            var saved = File.ReadAllBytes(Directory.GetFiles(Path.Combine(phone.SdCard, "Pictures", "ModernMemeMaker")).Single());
            // The blob stored under the meme's FileName must match the saved file byte for byte.
            // Single requires the save to have left exactly one file in that folder.
            Assert.Equal(saved, await AzureStorage.DownloadFileAsync(meme.FileName));
        }

        [Fact]
        public void NoClosesTheQuestion()
        {
            var phone = SavedMemeAsking();

            phone.Button("No");

            Assert.DoesNotContain("Upload to Community Memes?", phone.Screen());
            Assert.DoesNotContain("toast: Meme uploaded", phone.Log);
        }

        [Fact]
        public async Task ABannedUserGetsBannedAndNothingIsUploaded()
        {
            var phone = SavedMemeAsking();
            var name = AccountTests.NewName();
            await RestService.LogIn(name, "secret");
            // The user logs in first, and only then is the in-memory user's status set to Banned.
            // Yes therefore meets a banned user and must upload nothing, so NewestOf finds no
            // meme.
            GlobalValues.loggedInUser.Status = (int)UserStatusEnum.Banned;

            phone.Button("Yes");

            Assert.Contains("toast: Banned", phone.Log);
            Assert.Null(await NewestOf(name));
        }

        [Fact]
        public async Task AlwaysUploadSendsTheVersion2MemeAtOnce()
        {
            var phone = AppPhone.New();
            var name = AccountTests.NewName();
            await RestService.LogIn(name, "secret");
            phone.Launch("NewSelectImageActivity");
            phone.Tap("NextTextView");
            phone.Tap("CaptionImage_SettingsButton");
            phone.Tap("pref_alwaysUpload");
            phone.Back();
            phone.Tap("CaptionImage_NextTextView");

            // With always-upload set on the caption screen, this save uploads at once without
            // asking the question.
            phone.Tap("MemeFinished_SaveTextView");

            Assert.DoesNotContain("Upload to Community Memes?", phone.Screen());
            Assert.Contains("toast: Meme uploaded", phone.Log);
            Assert.NotNull(await NewestOf(name));
        }

        [Fact]
        public async Task APickedPictureIsShrunkAndUploadedFromTheCommunityMenu()
        {
            var phone = AppPhone.New();
            var name = AccountTests.NewName();
            await RestService.LogIn(name, "secret");
            phone.PutPicture("mine.jpg", 2000, 1500);
            phone.Launch("NewSelectImageActivity");
            phone.Tap("homeButton");

            phone.Tap("menuButton");
            phone.Menu("menu_reset_password");
            phone.Pick("Pictures/mine.jpg");

            Assert.Contains("toast: Meme uploaded", phone.Log);
            var meme = await NewestOf(name);
            var uploaded = AzureStorage.GetBitmapFromBytes(await AzureStorage.DownloadFileAsync(meme.FileName));
            // The 2000 by 1500 picture comes back as 500 by 375, a quarter of each side with the
            // 4:3 shape kept.
            Assert.Equal((500, 375), uploaded.Size());
        }
    }
}
