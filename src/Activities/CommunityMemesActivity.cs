/*
 * Shows a paged feed of community memes for one mode ("hot", "new" or "best"), fetched page by
 * page, with voting, profile links and an upload entry point. SetUpAsync loads the first page and
 * the user's reactions, then wires a ViewPager whose adapter reads communityMemesList directly.
 * Each page selection refreshes the points, owner and reaction labels, records a view, and near
 * the end of the loaded list appends the next page. Votes update the meme and userActionsList
 * locally, move the pager on, then send the vote to RestService. Changing mode or finishing a
 * stored login restarts the activity through RecreateActivity, so setup runs again from page 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Dmax.Dialog;
using ModernMemeMaker.Classes;
using ModernMemeMaker.Utils;
using Java.IO;
using Exception = System.Exception;

namespace ModernMemeMaker.Activities
{
    /// <summary>
    /// SingleTask means a new start while this activity is running is delivered to OnNewIntent
    /// rather than creating a second instance.
    /// </summary>
    [Activity(Label = "Modern Meme Maker", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask)]
    public class CommunityMemesActivity : FragmentActivity
    {
        ViewPager mPager;
        PagerAdapter mPagerAdapter;
        TextView pointsTextView;
        TextView memeOwnerTextView;
        Button upvoteButton;
        Button downvoteButton;
        TextView userActionTextView;

        /// <summary>
        /// Shared with CommunityMemeFragmentAdapter, whose Count reads it live, so each change must
        /// be followed by NotifyDataSetChanged on the pager adapter.
        /// </summary>
        public List<CommunityMeme> communityMemesList;
        /// <summary>
        /// The logged-in user's reactions for the loaded memes; CheckIfUserHasReacted uses it to
        /// hide the vote buttons.
        /// </summary>
        public List<UserAction> userActionsList;

        AdView adView;

        string memesMode;
        /// <summary>
        /// Zero-based page index; it starts at the default 0 and GetNewMemesPageAsync increments it
        /// before each fetch.
        /// </summary>
        int curPage;
        /// <summary>
        /// Set while a next-page fetch is pending so repeated page selections do not start a second
        /// fetch.
        /// </summary>
        bool IsGettingNewPage;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Window features must be requested before any content view is set, and SetUpAsync
            // sets the content view.
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(savedInstanceState);
            // SetUpAsync is async void, so OnCreate returns at its first await while loading
            // continues in the background.
            SetUpAsync();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // OnResume also runs right after OnCreate, before SetUpAsync has assigned adView;
            // LoadNewBannerAd returns early on null.
            AdHelper.LoadNewBannerAd(adView);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // The running feed is reached again from another screen's menu: another mode reloads it.
            if (intent.GetStringExtra("EXTRA_MEMES_MODE") != memesMode)
                RecreateActivity(intent.GetStringExtra("EXTRA_MEMES_MODE"));
        }

        private async void SetUpAsync()
        {
            SetContentView(Resource.Layout.CommunityMemesLayout);

            memeOwnerTextView = FindViewById<TextView>(Resource.Id.memeOwnerTextView);
            // The owner line is underlined because it opens a profile when tapped.
            memeOwnerTextView.PaintFlags |= PaintFlags.UnderlineText;

            // With no connection only a message is shown; none of the buttons or the pager get
            // handlers.
            if (!Helper.IsConnected())
            {
                NotAvailable("No internet connection");
                return;
            }

            // A missing or empty mode extra falls back to "hot".
            if (String.IsNullOrEmpty(Intent.GetStringExtra("EXTRA_MEMES_MODE")))
                memesMode = "hot";
            else memesMode = Intent.GetStringExtra("EXTRA_MEMES_MODE");

            var dialog = Helper.CreateProgressDialog(this, "Loading memes...");
            dialog.Show();
            // The stored login is restored before memes and reactions are fetched.
            await Helper.CheckStoredLogInInfoAsync(this);

            communityMemesList = new List<CommunityMeme>();
            communityMemesList = await Helper.GetCommunityMemesFromMode(memesMode, curPage, GlobalValues.amountMemesPerPage);
            // An empty first page ends setup with an error message and no pager.
            if (communityMemesList.Count == 0)
            {    
                dialog.Dismiss();
                NotAvailable("Error fetching memes, please try again later");
                return;
            }

            userActionsList = new List<UserAction>();
            // Replaces userActionsList with the reactions fetched for every loaded meme id.
            await GetUserReactionsAsync();
            
            var mainMenuButton = FindViewById<Button>(Resource.Id.mainMenuButton);
            mainMenuButton.Click += ShowMainMenu;
            
            var communityMemesMenuButton = FindViewById<Button>(Resource.Id.slideMenuButton);
            communityMemesMenuButton.Visibility = ViewStates.Visible;
            communityMemesMenuButton.Click += ShowCommunityMemesMenu;
            
            pointsTextView = FindViewById<TextView>(Resource.Id.pointsTextView);
            pointsTextView.Visibility = ViewStates.Visible;

            memeOwnerTextView.Visibility = ViewStates.Visible;
            memeOwnerTextView.Click += OpenUserProfile;

            mPager = FindViewById<ViewPager>(Resource.Id.pager);
            // The adapter keeps a reference to this activity and reads communityMemesList whenever
            // it needs a count or a page.
            mPagerAdapter = new CommunityMemeFragmentAdapter(SupportFragmentManager, this);
            
            mPager.Adapter = mPagerAdapter;
            // Keeps up to five pages on each side of the current one alive.
            mPager.OffscreenPageLimit = 5;
            // PageSelected is not raised for the initial page, so the first meme is filled in by
            // hand at the end of setup.
            mPager.PageSelected += PagerOnSelectedAsync;

            var leftArrowButton = FindViewById<Button>(Resource.Id.leftArrowButton);
            leftArrowButton.Visibility = ViewStates.Visible;
            leftArrowButton.Click += (s, e) =>
            {
                if (mPager.CurrentItem > 0)
                    mPager.SetCurrentItem(mPager.CurrentItem - 1, true);
            };

            var rightArrowButton = FindViewById<Button>(Resource.Id.rightArrowButton);
            rightArrowButton.Visibility = ViewStates.Visible;
            rightArrowButton.Click += (s, e) =>
            {
                // The right arrow stops at the last meme loaded so far.
                if (mPager.CurrentItem < communityMemesList.Count - 1)
                    mPager.SetCurrentItem(mPager.CurrentItem + 1, true);
            };
            
            upvoteButton = FindViewById<Button>(Resource.Id.upvoteButton);
            upvoteButton.Click += UpvoteButtonOnClickAsync;
            
            downvoteButton = FindViewById<Button>(Resource.Id.downvoteButton);
            downvoteButton.Click += DownvoteButtonOnClickAsync;

            userActionTextView = FindViewById<TextView>(Resource.Id.actionTextView);

            adView = FindViewById<AdView>(Resource.Id.adView);
            AdHelper.LoadNewBannerAd(adView);
            
            // Fills the points, owner and reaction labels for meme 0, records its view and may
            // start a next-page fetch.
            PagerOnSelectedAsync(null, new ViewPager.PageSelectedEventArgs(0));
            
            dialog.Dismiss();
        }

        public void RecreateActivity()
        {
            RecreateActivity(memesMode);
        }
        
        /// <summary>
        /// Reuses this activity's own intent with the new mode, finishes and starts it again, so
        /// SetUpAsync reruns with curPage 0 and fresh lists.
        /// </summary>
        public void RecreateActivity(string mode)
        {
            var intent = Intent;
            intent.PutExtra("EXTRA_MEMES_MODE", mode);
            Finish();
            StartActivity(intent);
        }
        
        /// <summary>
        /// Checks the connection and the meme, then votes if logged in; otherwise it tries the
        /// stored login, restarting on success or handing the meme and "upvote" to the login
        /// dialog.
        /// </summary>
        private async void UpvoteButtonOnClickAsync(object sender, EventArgs e)
        {
            if (!Helper.IsConnected())
            {
                Toast.MakeText(this, "No internet connection! ", ToastLength.Short).Show();
                return;
            }             
            if (communityMemesList[mPager.CurrentItem] == null)
                return;

            if (!Helper.IsLoggedIn())
            {
                var dialog = Helper.CreateProgressDialog(this, "Logging in...");
                dialog.Show();
                await Helper.CheckStoredLogInInfoAsync(this);
                dialog.Dismiss();
                
                if(GlobalValues.loggedInUser != null)
                    RecreateActivity();
                else Helper.CallLoginDialog(this, communityMemesList[mPager.CurrentItem], "upvote");
            }        
            else await HandleUserActionUI(communityMemesList[mPager.CurrentItem], "upvote");
        }

        /// <summary>
        /// Applies a vote locally before the request. For example, upvoting meme 4 of 10 raises
        /// Upvotes, adds the action so the vote buttons hide, moves to meme 5, and then awaits the
        /// request. Text other than "upvote" or "downvote" does nothing, and
        /// GlobalValues.loggedInUser must be set.
        /// </summary>
        public async Task HandleUserActionUI(CommunityMeme meme, string actionText)
        {
            if (actionText.Equals("upvote"))
            {
                meme.Upvotes += 1;
                userActionsList.Add(new UserAction(GlobalValues.loggedInUser.Id, actionText, meme.Id));
                // Re-running the page handler on the current index refreshes the labels from the
                // new counts and action. It also calls Visualize again and may start a page fetch.
                PagerOnSelectedAsync(null, new ViewPager.PageSelectedEventArgs(mPager.CurrentItem));
                
                if (mPager.CurrentItem != communityMemesList.Count - 1)
                    mPager.CurrentItem = mPager.CurrentItem + 1;
                
                // The request is awaited only after the UI change, so the local count and action
                // stay whatever the request returns.
                await RestService.Upvote(meme, GlobalValues.loggedInUser);
            }
            else if (actionText.Equals("downvote"))
            {
                meme.Downvotes += 1;
                userActionsList.Add(new UserAction(GlobalValues.loggedInUser.Id, actionText, meme.Id));
                PagerOnSelectedAsync(null,new ViewPager.PageSelectedEventArgs(mPager.CurrentItem));

                if (mPager.CurrentItem != communityMemesList.Count - 1)
                    mPager.CurrentItem = mPager.CurrentItem + 1;
                
                await RestService.Downvote(meme, GlobalValues.loggedInUser);
            }
        }

        /// <summary>
        /// Mirrors UpvoteButtonOnClickAsync with "downvote".
        /// </summary>
        private async void DownvoteButtonOnClickAsync(object sender, EventArgs e)
        {
            if (!Helper.IsConnected())
            {
                Toast.MakeText(this, "No internet connection! ", ToastLength.Short).Show();
                return;
            }

            if (communityMemesList[mPager.CurrentItem] == null)
                return;

            if (!Helper.IsLoggedIn())
            {
                var dialog = Helper.CreateProgressDialog(this, "Logging in...");
                dialog.Show();
                await Helper.CheckStoredLogInInfoAsync(this);
                dialog.Dismiss();
                
                if(GlobalValues.loggedInUser != null)
                    RecreateActivity();
                else Helper.CallLoginDialog(this, communityMemesList[mPager.CurrentItem], "downvote");
            }        
            else await HandleUserActionUI(communityMemesList[mPager.CurrentItem], "downvote");
        }

        /// <summary>
        /// Reuses the owner label to show a status message.
        /// </summary>
        private void NotAvailable(string message)
        {
            memeOwnerTextView.Text = message;
            memeOwnerTextView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// A null meme hides the points label.
        /// </summary>
        private void SetPointsText(CommunityMeme meme)
        {
            if (meme == null)
            {
                pointsTextView.Visibility = ViewStates.Invisible;
                return;
            }

            // For example, 3 upvotes and 5 downvotes show "-2" in red, 7 and 2 show "+5" in green,
            // and equal counts show "0" in white.
            var points = meme.Upvotes - meme.Downvotes;
            if (points < 0)
            {
                pointsTextView.Text = points.ToString();
                pointsTextView.SetTextColor(Color.Red);
            }
            else if (points > 0)
            {
                pointsTextView.Text = "+" + points;
                pointsTextView.SetTextColor(Color.Green);
            }
            else
            {
                pointsTextView.Text = points.ToString();
                pointsTextView.SetTextColor(Color.White);
            }
           
            pointsTextView.Visibility = ViewStates.Visible;
        }

        private void SetMemeOwnerText(CommunityMeme meme)
        {
            if (meme == null)
            {
                memeOwnerTextView.Visibility = ViewStates.Invisible;
                return;
            }

            memeOwnerTextView.Text = $"Sent by {meme.OwnerUsername} (Tap to open profile)";
            memeOwnerTextView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Replaces the whole list with the actions fetched for the ids of all loaded memes.
        /// </summary>
        public async Task GetUserReactionsAsync()
        {
            userActionsList = await RestService.GetUserActionsFromMemesIdList(communityMemesList.Select(e => e.Id).ToList());
        }

        private void CheckIfUserHasReacted(CommunityMeme meme)
        {
            // Only the first action found for the meme is shown.
            var userAction = userActionsList.FirstOrDefault(e => e.CommunityMemeId == meme.Id);
            if (userAction != null)
            {
                // The action text is turned into past tense by adding "d", so "upvote" becomes
                // "You upvoted this meme".
                userActionTextView.Text = "You " + userAction.ActionText + "d this meme";
                userActionTextView.Visibility = ViewStates.Visible;
                upvoteButton.Visibility = ViewStates.Invisible;
                downvoteButton.Visibility = ViewStates.Invisible;
            }
            else
            {
                userActionTextView.Visibility = ViewStates.Invisible;
                upvoteButton.Visibility = ViewStates.Visible;
                downvoteButton.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Handles both real page changes and the manual calls from setup and voting.
        /// </summary>
        private async void PagerOnSelectedAsync(object sender, ViewPager.PageSelectedEventArgs e)
        {
            if (communityMemesList.Count >= e.Position)
            {
                var meme = communityMemesList[e.Position];
                // Records a view for the meme without awaiting the call.
                RestService.Visualize(meme.Id);
                SetPointsText(meme);
                SetMemeOwnerText(meme);
                CheckIfUserHasReacted(meme);
            }

            // Fetches the next page once the position reaches 70% of the last index. With 10 memes
            // the threshold is (10 - 1) * 0.7 = 6.3, so positions 7 to 9 trigger it; after a
            // second page of 10 it becomes 13.3.
            if (e.Position >= (communityMemesList.Count - 1) * 0.7 && !IsGettingNewPage)
            {
                await GetNewMemesPageAsync();
            }
        }

        /// <summary>
        /// Advances curPage, appends that page's memes and tells the pager adapter its count
        /// changed. Reactions for the new ids are added only when logged in, and the flag is then
        /// cleared. An empty page adds nothing but still advances curPage.
        /// </summary>
        private async Task GetNewMemesPageAsync()
        {
            IsGettingNewPage = true;
            curPage++;
            var newList = await Helper.GetCommunityMemesFromMode(memesMode, curPage, GlobalValues.amountMemesPerPage);
            communityMemesList.AddRange(newList);
            mPager.Adapter.NotifyDataSetChanged();
            
            if (Helper.IsLoggedIn())
            {
                userActionsList.AddRange(await RestService.GetUserActionsFromMemesIdList(newList.Select(e => e.Id).ToList()));
            }

            IsGettingNewPage = false;
        }
        
        private void OpenUserProfile(object sender, EventArgs e)
        {
            // The pager is null when setup stopped early, for example offline, while the owner
            // label is still tappable.
            if (mPager == null)
                return;
            if (communityMemesList[mPager.CurrentItem] == null)
                return;
            
            Intent intent = new Intent(this, typeof(UserProfileActivity));
            intent.PutExtra("EXTRA_USERPROFILE_ID", communityMemesList[mPager.CurrentItem].OwnerId);
            intent.PutExtra("EXTRA_USERPROFILE_NAME", communityMemesList[mPager.CurrentItem].OwnerUsername);
            // NoHistory keeps the profile screen out of the back stack once the user leaves it.
            intent.AddFlags(ActivityFlags.NoHistory);
            StartActivity(intent);
        }

        private void ShowMainMenu(object sender, EventArgs eventArgs)
        {
            PopupMenu popup = new PopupMenu(this, (View) sender);
            var field = popup.Class.GetDeclaredField("mPopup");
            field.Accessible = true;
            field.Get(popup);

            popup.Inflate(Resource.Layout.CommunityPopupMenu);
            popup.MenuItemClick += (s1, arg1) =>
            {
                switch (arg1.Item.ItemId)
                {
                    case Resource.Id.menu_item_image_maker:
                        Intent intent = new Intent(this, typeof(ImageMemeActivity));
                        // ReorderToFront brings a running ImageMemeActivity forward instead of
                        // starting another one.
                        intent.AddFlags(ActivityFlags.ReorderToFront);
                        StartActivity(intent);
                        break;
                    case Resource.Id.menu_item_meme_gallery:
                        break;
                    // The "best" menu item maps to mode "hot", and "all time best" maps to mode
                    // "best".
                    case Resource.Id.menu_item_best:
                        RecreateActivity("hot");
                        break;
                    case Resource.Id.menu_item_new:
                        RecreateActivity("new");                        
                        break;
                    case Resource.Id.menu_item_all_time_best:
                        RecreateActivity("best");
                        break;                    
                    case Resource.Id.menu_item_user_profile:
                        Intent userIntent = new Intent(this, typeof(UserProfileActivity));
                        // Passes -1 as the profile id instead of a meme owner's id.
                        userIntent.PutExtra("EXTRA_USERPROFILE_ID", -1);
                        userIntent.AddFlags(ActivityFlags.NoHistory);
                        StartActivity(userIntent);
                        break;
                    
                    case Resource.Id.menu_item_settings:
                        Intent settingsIntent = new Intent(this, typeof(SettingsActivity));
                        settingsIntent.AddFlags(ActivityFlags.ReorderToFront);
                        StartActivity(settingsIntent);
                        break;
                    
                    case Resource.Id.menu_item_rate_app:
                        Helper.OpenRateApp(this);
                        break;
                    case Resource.Id.menu_item_about:
                        break;
                }
            };
            popup.Show();
        }

        /// <summary>
        /// Shows the community popup, whose only handled item starts an upload.
        /// </summary>
        private void ShowCommunityMemesMenu(object sender, EventArgs eventArgs)
        {
            PopupMenu popup = new PopupMenu(this, (View) sender);
            var field = popup.Class.GetDeclaredField("mPopup");
            field.Accessible = true;
            field.Get(popup);

            popup.Inflate(Resource.Layout.PopupMemes);
            popup.MenuItemClick += (s1, arg1) =>
            {
                switch (arg1.Item.ItemId)
                {
                    case Resource.Id.menu_item_upload:
                        UploadMemeAsync();
                        break;
                }
            };
            popup.Show();
        }

        /// <summary>
        /// Follows the same connection and login checks as voting, but the login dialog gets no
        /// meme, and a logged-in user goes straight to the image picker.
        /// </summary>
        private async void UploadMemeAsync()
        {
            if (!Helper.IsConnected())
            {
                Toast.MakeText(this, "No internet connection! ", ToastLength.Short).Show();
                return;
            }                
            if (!Helper.IsLoggedIn())
            {
                var dialog = Helper.CreateProgressDialog(this, "Logging in...");
                dialog.Show();
                await Helper.CheckStoredLogInInfoAsync(this);
                dialog.Dismiss();                

                if(GlobalValues.loggedInUser != null)
                    RecreateActivity();
                else Helper.CallLoginDialog(this);
            }        
            else OpenGallerySelectMeme();
        }

        private void OpenGallerySelectMeme()
        {
            var intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            // Asks pickers to offer only content that is on the device.
            intent.PutExtra(Intent.ExtraLocalOnly, true);
            // Request code PickImageId is matched in OnActivityResult.
            StartActivityForResult(Intent.CreateChooser(intent, "Select Image"), (int)ActivityIdEnum.PickImageId);
        }

        private void ShareMemeButtonOnClick()
        {
        }

        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            switch (requestCode)
            {
                case (int)ActivityIdEnum.PickImageId:
                    if (resultCode == Result.Ok && data != null)
                    {
                        try
                        {
                            // The file system path is needed for the upload, so a picked item
                            // without one is rejected.
                            if (Helper.GetPathToMedia(ApplicationContext, data.Data) == null)
                            {
                                Toast.MakeText(this, "Error! Try using images that are stored locally!", ToastLength.Short)
                                    .Show();
                                return; //no path = error
                            }

                            var meme = new ImageMeme {imageUri = data.Data};
                            // A downscaled bitmap is decoded from the picked URI; null means it
                            // could not be read.
                            meme.memeBitmap = Helper.GetSmallBitmapFromUri(this, meme.imageUri);

                            if (meme.memeBitmap == null)
                            {
                                Toast.MakeText(this, "Error! Could not open file!", ToastLength.Short).Show();
                                return;
                            }
                            //set last saved image path
                            meme.lastSavedPath = Helper.GetPathToMedia(ApplicationContext, meme.imageUri);
                            var dialog = Helper.CreateProgressDialog(this, "Uploading...");
                            dialog.Show();
                            await meme.UploadAsyncFromBitmap(this);
                            dialog.Dismiss();
                        }
                        catch (Exception exception)
                        {
                            // Any failure while resolving, decoding or uploading ends in this
                            // toast.
                            Toast.MakeText(this, "Error! Image is not stored locally or is too big!", ToastLength.Short)
                                .Show();
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// FragmentStatePagerAdapter drops off-screen fragments and keeps only their saved state.
        /// GetItem builds a new CommunityMemeFragment for the meme at that position.
        /// </summary>
        private class CommunityMemeFragmentAdapter : FragmentStatePagerAdapter
        {
            private CommunityMemesActivity that;

            public CommunityMemeFragmentAdapter(Android.Support.V4.App.FragmentManager fm, CommunityMemesActivity that) : base(fm)
            {
                this.that = that;
            }

            public override int Count
            {
                get { return that.communityMemesList.Count; }
            }

            public override Android.Support.V4.App.Fragment GetItem(int position)
            {
                return CommunityMemeFragment.NewInstance(that.communityMemesList[position]);
            }
        }
    }
}
