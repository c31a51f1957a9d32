/*
 * Checks the community features of both app versions against the memes service: the version 1 feed
 * from the drawer of ImageMemeActivity and the version 2 feed from NewSelectImageActivity, with
 * votes, profiles and the top 10. Seed puts memes there through the app's own RestService and
 * AzureStorage calls, makes each point with a vote of a separate new user, then logs out. Each
 * test then drives a new phone through taps, menus and spinners and compares its screen with the
 * service's answers. The service keeps what earlier tests left, so assertions look at the newest
 * memes or at values read back from the service.
 */
using Android.Graphics;
using Android.Support.V4.View;
using Android.Widget;
using ModernMemeMaker.Activities;
using ModernMemeMaker.Classes;
using StandIn;
using Xunit;

namespace ModernMemeMaker.Tests
{
    /// <summary>Jobs 16 to 18 and 21 to 25: the feeds, votes, profiles and top 10, on memes that the
    /// app's own RestService and AzureStorage put on the services (stubs/with-services).</summary>
    public class CommunityTests
    {
        /// <summary>A new user with memes of those points (made with votes of other new users),
        /// uploaded oldest first; the API's "new" feed shows the last one first.</summary>
        static async Task<(Person owner, List<CommunityMeme> memes)> Seed(params int[] points)
        {
            AzureStorage.Initialize();
            // Logs in a brand-new user, whom the service creates; the user is then read from
            // GlobalValues.loggedInUser.
            await RestService.LogIn(AccountTests.NewName(), "pw");
            var owner = GlobalValues.loggedInUser;
            var memes = new List<CommunityMeme>();
            foreach (int p in points)
            {
                // Each meme is a 120 by 90 JPEG, the size the share and profile tests check for.
                var picture = Bitmap.CreateBitmap(120, 90, Bitmap.Config.Argb8888);
                using var jpeg = new MemoryStream();
                picture.Compress(Bitmap.CompressFormat.Jpeg, 90, jpeg);
                var file = await AzureStorage.UploadFileAsync(new MemoryStream(jpeg.ToArray()));
                await RestService.InsertCommunityMeme(new CommunityMeme(owner.Id, owner.Username, file));
                // Tests run one at a time, so the newest meme on the service is the one just
                // inserted; page 0 of size 1 of the new feed gives it with its id.
                var meme = (await RestService.GetNewCommunityMemes(0, 1)).Single();
                // One vote per point, each from another new user, because the service replaces a
                // user's earlier vote on a meme. Worked example: p = 2 gives two upvotes, p = -1
                // one downvote, p = 0 none.
                for (int i = 0; i < Math.Abs(p); i++)
                {
                    await RestService.LogIn(AccountTests.NewName(), "pw");
                    meme = p > 0 ? await RestService.Upvote(meme, GlobalValues.loggedInUser) : await RestService.Downvote(meme, GlobalValues.loggedInUser);
                }
                memes.Add(meme);
            }
            // Clears the user so that what follows starts logged out.
            GlobalValues.loggedInUser = null;
            return (owner, memes);
        }

        /// <summary>
        /// Opens a version 1 feed: the top menu of ImageMemeActivity, then the named drawer item.
        /// </summary>
        static Phone Feed(string menuItem)
        {
            var phone = AppPhone.New();
            phone.Launch("ImageMemeActivity");
            phone.Tap("topMenuButton");
            phone.Menu(menuItem);
            return phone;
        }

        static string Text(Phone phone, string id) => phone.Find<TextView>(id)?.Text;

        [Fact]
        public async Task FeedV1ShowsPointsInTheirColoursAndTheOwner()
        {
            // Worked example: memes of 0, -1 and +2 points go up in that order, so the
            // newest-first feed shows +2, then -1, then 0.
            var (owner, _) = await Seed(0, -1, 2);
            var phone = Feed("nav_newly_submitted");

            Assert.Equal("+2", Text(phone, "pointsTextView"));
            // Positive points read with a plus sign in green, negative in red, zero in white.
            Assert.Equal(Color.Green, phone.Find<TextView>("pointsTextView").TextColor);
            Assert.Equal("Sent by " + owner.Username + " (Tap to open profile)", Text(phone, "memeOwnerTextView"));
            Assert.NotNull(phone.Picture("communityMemeImageView"));
            phone.Tap("rightArrowButton");
            Assert.Equal(("-1", Color.Red), (Text(phone, "pointsTextView"), phone.Find<TextView>("pointsTextView").TextColor));
            phone.Tap("rightArrowButton");
            Assert.Equal(("0", Color.White), (Text(phone, "pointsTextView"), phone.Find<TextView>("pointsTextView").TextColor));
            phone.Tap("leftArrowButton");
            Assert.Equal("-1", Text(phone, "pointsTextView"));
        }

        [Fact]
        public async Task AVoteNeedsALogInThenCountsOnTheServerAndMovesOn()
        {
            // The newest meme, memes[1], has 1 point and is shown first.
            var (_, memes) = await Seed(0, 1);
            var phone = Feed("nav_newly_submitted");

            // A vote while logged out opens the log-in dialog; after logging in, the vote is sent.
            phone.Tap("upvoteButton");
            phone.Type("edit_username", AccountTests.NewName());
            phone.Type("edit_password", "secret");
            phone.Tap("bt_login");

            Assert.IsType<CommunityMemesActivity>(phone.Top);
            // The feed moved on to item 1 and the server's upvotes went from 1 to 2.
            Assert.Equal(1, phone.Find<ViewPager>("pager").CurrentItem);
            Assert.Equal(2, (await RestService.GetCommunityMeme(memes[1].Id)).Upvotes);
            // Back on the voted meme: +2, the action text names the upvote, and the vote buttons
            // are gone.
            phone.Tap("leftArrowButton");
            Assert.Equal("+2", Text(phone, "pointsTextView"));
            Assert.Equal("You upvoted this meme", Text(phone, "actionTextView"));
            Assert.Null(phone.Find("upvoteButton"));
        }

        [Fact]
        public async Task TheMemeMakersMenuSwitchesTheRunningFeedToItsMode()
        {
            // 1 point, then 0, so the newest meme has 0 points.
            await Seed(1, 0);
            var phone = Feed("nav_best");
            phone.Tap("mainMenuButton");
            phone.Menu("menu_item_image_maker");

            phone.Tap("topMenuButton");
            phone.Menu("nav_newly_submitted");

            // The feed on top shows the newest meme's 0 points, so it switched from best to new
            // order.
            Assert.IsType<CommunityMemesActivity>(phone.Top);
            Assert.Equal("0", Text(phone, "pointsTextView"));
        }

        [Fact]
        public async Task OfflineFeedsAndVotesSayThereIsNoConnection()
        {
            await Seed(0);
            var phone = Feed("nav_hot");
            // The feed loads before the phone goes offline, so only the vote and the feed change
            // below run without a connection.
            phone.SetOnline(false);

            phone.Tap("downvoteButton");
            // The toast text ends with a space, matched as it is.
            Assert.Contains("toast: No internet connection! ", phone.Log);

            phone.Tap("mainMenuButton");
            phone.Menu("menu_item_new");
            Assert.Equal("No internet connection", Text(phone, "memeOwnerTextView"));
        }

        [Fact]
        public async Task TheNextPageLoadsAt70PercentOfTheList()
        {
            // 31 memes of 0 points, so the service holds more than a first page of 30 even without
            // earlier tests' memes.
            await Seed(new int[31]);
            var phone = Feed("nav_newly_submitted");
            var pager = phone.Find<ViewPager>("pager");
            var feed = (CommunityMemesActivity)phone.Top;

            // Worked example: item 20, the 21st of 30, leaves the list at 30; item 21, at 70
            // percent (21 of 30), adds the next page.
            phone.Do(() => pager.CurrentItem = 20);
            Assert.Equal(30, feed.communityMemesList.Count);
            phone.Do(() => pager.CurrentItem = 21);

            Assert.True(feed.communityMemesList.Count > 30);
            Assert.Equal(feed.communityMemesList.Count, pager.Adapter.Count);
        }

        [Fact]
        public async Task AfterAnUploadFromTheFeedTheMenuStillSwitchesTheFeed()
        {
            await Seed(0);
            var phone = Feed("nav_hot");
            phone.PutPicture("mine.jpg", 300, 200);
            // The user logs in through RestService directly, so the upload below needs no dialog.
            await RestService.LogIn(AccountTests.NewName(), "secret");
            phone.Tap("slideMenuButton");
            phone.Menu("menu_item_upload");
            phone.Pick("Pictures/mine.jpg");
            Assert.Contains("toast: Meme uploaded", phone.Log);

            phone.Tap("mainMenuButton");
            phone.Menu("menu_item_new");

            Assert.IsType<CommunityMemesActivity>(phone.Top);
            // The picker is closed and the new feed has an adapter, so the menu still switched the
            // feed after the upload.
            Assert.DoesNotContain("== picker", phone.Screen());
            Assert.NotNull(phone.Find<ViewPager>("pager").Adapter);
        }

        [Fact]
        public async Task FeedV2PagesPastTheFirst30Memes()
        {
            // 35 memes, so a second page exists beyond the first 30.
            await Seed(new int[35]);
            var phone = AppPhone.New();
            phone.Launch("NewSelectImageActivity");
            phone.Tap("homeButton");
            // Spinner position 2 is the newest-first feed, as the test on keeping the category
            // checks against the service's new list.
            phone.Select("memeCategorySpinner", 2);
            var feed = (NewCommunityMemesActivity)phone.Top;
            var pager = phone.Find<ViewPager>("memePager");

            // Item 21 loads the next page; item 31 exists only after that load.
            phone.Do(() => pager.CurrentItem = 21);
            phone.Do(() => pager.CurrentItem = 31);

            Assert.True(feed.communityMemesList.Count > 30);
            // The screen counts pages from 1, so item 31 is page 32.
            Assert.Contains("memePager (ViewPager) page 32 of " + feed.communityMemesList.Count, phone.Screen());
            // Position 0 reloads the feed best first, matching the service's first best meme.
            phone.Select("memeCategorySpinner", 0);
            Assert.Equal((await RestService.GetBestOfCommunityMemes(0, 1)).Single().Id, feed.communityMemesList[0].Id);
        }

        [Fact]
        public async Task FeedV2ShowsPointsAndAVoteReplacesTheEarlierOne()
        {
            var (owner, memes) = await Seed(3);
            var phone = AppPhone.New();
            phone.Launch("NewSelectImageActivity");
            phone.Tap("homeButton");
            phone.Select("memeCategorySpinner", 2);
            Assert.Equal((owner.Username, "+3 points"), (Text(phone, "memesOwnerName"), Text(phone, "pointsTextView")));
            phone.Tap("upvoteButton");
            phone.Type("edit_username", AccountTests.NewName());
            phone.Type("edit_password", "secret");
            phone.Tap("bt_login");
            var feed = (NewCommunityMemesActivity)phone.Top;
            phone.Do(() => phone.Find<ViewPager>("memePager").CurrentItem = 0);
            // Upvote after log-in: 3 + 1 = 4 points, with the upvote icon pressed.
            Assert.Equal("+4 points", Text(phone, "pointsTextView"));
            Assert.Contains("background=icon_upvote_pressed", phone.Screen());

            // Downvoting the same meme replaces the upvote: the service undoes it and adds a
            // downvote, leaving 3 upvotes and 1 downvote, shown as +2. Only one action of this
            // user on the meme stays in the feed's list.
            phone.Tap("downvoteButton");
            phone.Do(() => phone.Find<ViewPager>("memePager").CurrentItem = 0);

            var server = await RestService.GetCommunityMeme(memes[0].Id);
            Assert.Equal((3, 1), (server.Upvotes, server.Downvotes));
            Assert.Equal("+2 points", Text(phone, "pointsTextView"));
            Assert.Contains("background=icon_downvote_pressed", phone.Screen());
            Assert.Single(feed.userActionsList, a => a.CommunityMemeId == memes[0].Id);
        }

        [Fact]
        public async Task FeedV2KeepsItsCategoryWhenALogInReloadsIt()
        {
            await Seed(0);
            var phone = AppPhone.New();
            phone.Launch("NewSelectImageActivity");
            phone.Tap("homeButton");
            phone.Select("memeCategorySpinner", 2);
            phone.Tap("menuButton");
            // The log-in dialog is opened here through the feed's menu item menu_reset_password.
            phone.Menu("menu_reset_password");
            phone.Type("edit_username", AccountTests.NewName());
            phone.Type("edit_password", "secret");

            // The log-in reloads the feed, which keeps position 2 and starts with the service's
            // newest meme.
            phone.Tap("bt_login");

            Assert.Equal(2, phone.Find<Spinner>("memeCategorySpinner").SelectedItemPosition);
            var newest = (await RestService.GetNewCommunityMemes(0, 1)).Single();
            Assert.Equal(newest.Id, ((NewCommunityMemesActivity)phone.Top).communityMemesList[0].Id);
        }

        [Fact]
        public async Task AVoteV2BeforeTheFeedHasLoadedDoesNothing()
        {
            await Seed(0);
            var phone = AppPhone.New();
            phone.Launch("NewSelectImageActivity");

            // Starts the feed and queues an upvote click in the same UI call, so the click comes
            // while the feed is still loading.
            phone.Do(() =>
            {
                phone.Top.StartActivity(new Android.Content.Intent(phone.Top, typeof(NewCommunityMemesActivity)));
                phone.Post(() => phone.Find<Button>("upvoteButton").PerformClick());
            });

            // The early click crashed nothing and opened no dialog, and the feed still loaded
            // afterwards.
            Assert.Empty(phone.Crashes);
            Assert.DoesNotContain("== dialog", phone.Screen());
            Assert.NotEmpty(((NewCommunityMemesActivity)phone.Top).communityMemesList);
        }

        [Fact]
        public async Task FeedV2SharesTheCurrentMeme()
        {
            await Seed(0);
            var phone = AppPhone.New();
            phone.Launch("NewSelectImageActivity");
            phone.Tap("homeButton");

            // Share saves the current meme in Pictures/ModernMemeMaker, the only file there on
            // this new phone, and logs a chooser for a send intent ending with that file's path.
            phone.Tap("shareButton");

            var saved = Directory.GetFiles(Path.Combine(phone.SdCard, "Pictures", "ModernMemeMaker")).Single();
            Assert.Equal((120, 90), BitmapFactory.DecodeFile(saved).Size());
            Assert.Contains(phone.Log, l => l.StartsWith("intent chooser \"Share meme via\" act=android.intent.action.SEND")
                && l.EndsWith("/ModernMemeMaker/" + Path.GetFileName(saved)));
        }

        [Fact]
        public async Task TheOwnersProfileShowsRankPointsAndMemesAndTop10OpensAUser()
        {
            // Worked example: memes of 5 and 2 points, all upvotes, give 7 points, 7 upvotes, 0
            // downvotes and 2 memes.
            var (owner, _) = await Seed(5, 2);
            var phone = Feed("nav_newly_submitted");

            phone.Tap("memeOwnerTextView");

            Assert.IsType<UserProfileActivity>(phone.Top);
            Assert.Equal((owner.Username, "+7"), (Text(phone, "profile_username"), Text(phone, "user_points")));
            Assert.Equal("#1 (Tap to view top 10)", Text(phone, "user_ranking"));
            Assert.Equal(("7 memes", "0 memes", "2 Accepted Memes:"), (Text(phone, "upvotes"), Text(phone, "downvotes"), Text(phone, "acceptedMemes")));
            Assert.Equal((120, 90), phone.Picture("communityMemeImageView").Size());
            // The ranking text opens the top 10; row 0 reads #1, and item 1 opens the service's
            // second user, ranked #2.
            phone.Tap("user_ranking");
            Assert.Equal("#1", phone.Rows("list")[0]);
            var second = (await RestService.GetTop10Users())[1];
            phone.Item("list", 1);
            Assert.Equal(second.Value, Text(phone, "profile_username"));
            Assert.StartsWith("#2 ", Text(phone, "user_ranking"));
        }

        [Fact]
        public async Task TheProfileV2ShowsTheOwnerFromTheFeedAndTop10()
        {
            // One upvote gives 1 point, 1 upvote, 0 downvotes and 1 meme; the rank depends on
            // earlier tests, so only its form is checked.
            var (owner, _) = await Seed(1);
            var phone = AppPhone.New();
            phone.Launch("NewSelectImageActivity");
            phone.Tap("homeButton");
            phone.Select("memeCategorySpinner", 2);

            phone.Tap("memesOwnerName");

            Assert.IsType<NewUserProfileActivity>(phone.Top);
            Assert.Equal(owner.Username, Text(phone, "UserProfile_UserNameTextView"));
            Assert.Matches(@"^Ranked #\d+ with 1 points and:$", Text(phone, "UserProfile_RankTextView"));
            Assert.Equal(("1 upvotes", "0 downvotes", "1 accepted memes:"), (Text(phone, "UserProfile_UpvotesTextView"),
                Text(phone, "UserProfile_DownvotesTextView"), Text(phone, "UserProfile_AcceptedMemesTextView")));
            phone.Tap("UserProfile_RankTextView");
            var first = (await RestService.GetTop10Users())[0];
            // Item 0 of the top 10 opens the service's first user.
            phone.Item("list", 0);
            Assert.Equal(first.Value, Text(phone, "UserProfile_UserNameTextView"));
        }

        [Fact]
        public void AnUnknownUserIsNotFound()
        {
            var phone = AppPhone.New();
            phone.Launch("ImageMemeActivity");
            var intent = new Android.Content.Intent(phone.Top, typeof(UserProfileActivity));
            // An id no user is expected to have; the service answers an unknown id with not found,
            // which the profile shows in place of a username.
            intent.PutExtra("EXTRA_USERPROFILE_ID", 999999);

            phone.Do(() => phone.Top.StartActivity(intent));

            Assert.Equal("User not found", Text(phone, "profile_username"));
        }
    }
}
