/*
 * Shows a user's community profile: points, rank, vote totals and a pager of that user's accepted
 * memes, fetched through RestService. The launching intent decides whose profile it is.
 * EXTRA_USERPROFILE_ID of -1 means the signed-in user, logging in from stored details if needed,
 * and any other id is shown with the name passed beside it. Choosing someone from the top-10 list,
 * or the account item in the menu, reloads the screen by finishing it and starting it again with
 * changed extras. The pager and most views are wired only after the profile has loaded.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.Util;
using Android.Views;
using Android.Widget;
using CropImageLibrary;
using Java.IO;
using Java.Lang;

using Dmax.Dialog;
using ModernMemeMaker.Classes;
using ModernMemeMaker.Utils;
using Exception = System.Exception;
using Android.Support.V4.Content;
using Android.Net;
using Newtonsoft.Json;
using Uri = Android.Net.Uri;
using Android.Support.V4.App;
using Android.Support.V4.View;

namespace ModernMemeMaker.Activities
{
    [Activity (Label = "Modern Meme Maker", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleInstance)]
    public class UserProfileActivity : FragmentActivity
    {
        ViewPager mPager;
        PagerAdapter mPagerAdapter;
 
        private TextView profileUserNameTextView;
        private TextView profilePointsTextView;
        private TextView profileRankTextView;
        private TextView profileUpvotesTextView;
        private TextView profileDownvotesTextView;
        private TextView acceptedMemesTextView;

        /// <summary>
        /// Set in SetUpAsync. The pager adapter and the page handler read its communityMemes, so
        /// neither is attached until the profile exists.
        /// </summary>
        private UserProfileWrapper userProfile;
        private Top10UsersAdapter top10UsersAdapter;

        protected override void OnCreate(Bundle savedInstanceState) {
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(savedInstanceState);
            SetUpAsync();
        }

        /// <summary>
        /// Async void, so OnCreate returns while login and profile loading continue. Both menu
        /// buttons are wired before any network check, so navigation works even when no profile can
        /// be shown.
        /// </summary>
        private async void SetUpAsync() {
            SetContentView(Resource.Layout.user_profile);

            profileUserNameTextView = FindViewById<TextView>(Resource.Id.profile_username);

            var topMenuButton = FindViewById<Button>(Resource.Id.userTopMenuButton);
            topMenuButton.Click += ShowMainMenu;

            var notAvailableTopMenuButton = FindViewById<Button>(Resource.Id.notAvailableTopMenuButton);
            notAvailableTopMenuButton.Click += ShowMainMenu;

            if (!Helper.IsConnected()) {
                // NotAvailable writes into the username view, which is the only text view found
                // before this point.
                NotAvailable("No internet connection");
                return;
            }

            int userId;
            string userName;

            // An id of -1 asks for the user's own profile; ImageMemeActivity's menu and
            // RecreateActivity both send it.
            if (this.Intent.GetIntExtra("EXTRA_USERPROFILE_ID", -1) == -1) {
                if (Helper.IsLoggedIn()) {
                    userId = GlobalValues.loggedInUser.Id;
                    userName = GlobalValues.loggedInUser.Username;
                }
                else {
                    var logInDialog = Helper.CreateProgressDialog(this, "Logging in...");
                    logInDialog.Show();
                    await Helper.CheckStoredLogInInfoAsync(this);
                    logInDialog.Dismiss();

                    if (GlobalValues.loggedInUser != null) {
                        userId = GlobalValues.loggedInUser.Id;
                        userName = GlobalValues.loggedInUser.Username;
                    }
                    else {
                        // With no session and no usable stored login, the header is hidden and the
                        // not-available bar with its login button shows instead.
                        FindViewById<RelativeLayout>(Resource.Id.userHeaderSection).Visibility = ViewStates.Invisible;
                        FindViewById<RelativeLayout>(Resource.Id.notAvailableTopMenu).Visibility = ViewStates.Visible;
                        FindViewById<Button>(Resource.Id.loginButton).Click += LogIn;
                        return;
                    }
                }
            }
            else {
                // A real id arrived here, so the default of 1 is never used on this path. The name
                // comes from the intent and later overwrites the fetched profile's UserName.
                userId = this.Intent.GetIntExtra("EXTRA_USERPROFILE_ID", 1);
                userName = Intent.GetStringExtra("EXTRA_USERPROFILE_NAME");
            }

            var dialog = Helper.CreateProgressDialog(this, "Loading profile...");
            dialog.Show();

            // A null result means the user couldn't be loaded, so the screen shows "User not
            // found" and stops.
            userProfile = await RestService.GetUserProfile(userId);

            if (userProfile == null) {
                dialog.Dismiss();
                NotAvailable("User not found");
                return;
            }

            userProfile.UserName = userName;

            mPager = FindViewById<ViewPager>(Resource.Id.viewPager);
            mPagerAdapter = new CommunityMemeFragmentAdapter(SupportFragmentManager, this);
            mPager.Adapter = mPagerAdapter;
            // Keeps up to five pages on each side of the current one alive.
            mPager.OffscreenPageLimit = 5;
            mPager.PageSelected += PagerOnSelectedAsync;

            profilePointsTextView = FindViewById<TextView>(Resource.Id.user_points);
            profileRankTextView = FindViewById<TextView>(Resource.Id.user_ranking);
            profileUpvotesTextView = FindViewById<TextView>(Resource.Id.upvotes);
            profileDownvotesTextView = FindViewById<TextView>(Resource.Id.downvotes);
            acceptedMemesTextView = FindViewById<TextView>(Resource.Id.acceptedMemes);

            profileUserNameTextView.Text = userProfile.UserName;

            SetUserPointsText(userProfile.Points);
            profileRankTextView.PaintFlags |= PaintFlags.UnderlineText;
            // Shows the rank as, for example, "#3 (Tap to view top 10)", underlined to mark it as
            // tappable.
            profileRankTextView.Text = "#" + userProfile.Rank.ToString() + " (Tap to view top 10)";
            profileRankTextView.Click += ShowTop10UserProfilesAsync;
            profileUpvotesTextView.Text = userProfile.TotalUpvotes + " memes" ;
            profileDownvotesTextView.Text = userProfile.TotalDownvotes + " memes"; 
            SetUserCommunityMemesFragment();
            dialog.Dismiss();
        }

        /// <summary>
        /// Loads the top 10 before building the dialog on the adapter. Tapping an entry reopens
        /// this screen with that user's id (Key) and name (Value) put into the current intent. The
        /// guard ignores taps when no list was loaded.
        /// </summary>
        private async void ShowTop10UserProfilesAsync(object sender, System.EventArgs e)
        {
            top10UsersAdapter = new Top10UsersAdapter(this);
            await top10UsersAdapter.GetTop10UsersAsync();

            var builder = new AlertDialog.Builder(this);
            builder.SetTitle("Top 10 users");
            // The builder's callback is empty; the ListView ItemClick handler below does the
            // selection and dismisses the dialog.
            builder.SetAdapter(top10UsersAdapter, (obj, ar) => { });
            AlertDialog alert = builder.Create();

            alert.ListView.ItemClick += (s, ev) => {

                if (top10UsersAdapter == null || top10UsersAdapter.userList == null) {
                    return;
                }

                alert.Dismiss();

                var newIntent = this.Intent;
                newIntent.PutExtra("EXTRA_USERPROFILE_ID", top10UsersAdapter.userList[ev.Position].Key);
                newIntent.PutExtra("EXTRA_USERPROFILE_NAME", top10UsersAdapter.userList[ev.Position].Value);
                this.Finish();
                this.StartActivity(newIntent);
            };

            alert.Show();
        }

        /// <summary>
        /// Reports the id of the newly shown meme to RestService.Visualize.
        /// </summary>
        private void PagerOnSelectedAsync(object sender, ViewPager.PageSelectedEventArgs e)
        {
            if (userProfile.communityMemes.Count >= e.Position) {
                RestService.Visualize(userProfile.communityMemes[e.Position].Id);
            }

        }

        /// <summary>
        /// Builds one CommunityMemeFragment per accepted meme. Count reads the list each time it is
        /// asked, and the state adapter may destroy and recreate fragments as pages move out of
        /// range.
        /// </summary>
        private class CommunityMemeFragmentAdapter : FragmentStatePagerAdapter
        {
            UserProfileActivity that;

            public CommunityMemeFragmentAdapter(Android.Support.V4.App.FragmentManager fm, UserProfileActivity that) : base(fm)
            {
                this.that = that;
            }

            public override int Count {
                get { return that.userProfile.communityMemes.Count; }
            }
            public override Android.Support.V4.App.Fragment GetItem(int position) {
                return CommunityMemeFragment.NewInstance(that.userProfile.communityMemes[position]);
            }

        }

        private void LogIn(object sender, EventArgs eventArgs) {
            Helper.CallLoginDialog(this, 1);
        }

        /// <summary>
        /// Reloads this screen for the signed-in user. The current intent is reused with the id
        /// reset to -1, then the activity finishes and starts again.
        /// </summary>
        public void RecreateActivity() {
            var newIntent = this.Intent;
            newIntent.PutExtra("EXTRA_USERPROFILE_ID", -1);
            this.Finish();
            this.StartActivity(newIntent);
        }

        private void NotAvailable(string message) {
            profileUserNameTextView.Text = message;
        }

        /// <summary>
        /// Zero memes gives a black pager and no trailing colon. Three memes read "3 Accepted
        /// Memes:" over a white pager.
        /// </summary>
        private void SetUserCommunityMemesFragment() {
            if (userProfile.communityMemes.Count == 0) {
                acceptedMemesTextView.Text = userProfile.communityMemes.Count + " Accepted Memes";
                mPager.SetBackgroundColor(Color.Black);
            }
            else {
                acceptedMemesTextView.Text = userProfile.communityMemes.Count + " Accepted Memes:";
                mPager.SetBackgroundColor(Color.White);
            }
        }

        /// <summary>
        /// Shows a negative total in red as it is, a positive one in green with a plus sign (5
        /// becomes "+5"), and zero in white.
        /// </summary>
        private void SetUserPointsText(int points) {
            if (points < 0) {
                profilePointsTextView.SetTextColor(Color.Red);
                profilePointsTextView.Text = points.ToString();
            }
            else if (points > 0) {
                profilePointsTextView.SetTextColor(Color.Green);
                profilePointsTextView.Text = "+" + points.ToString();
            }
            else {
                profilePointsTextView.SetTextColor(Color.White);
                profilePointsTextView.Text = points.ToString();
            }
        }

        /// <summary>
        /// Uses the same menu as the main screen, except that nav_new reopens ImageMemeActivity and
        /// nav_account reloads this screen for the signed-in user.
        /// </summary>
        private void ShowMainMenu(object sender, EventArgs eventArgs) {
            var popup = new PopupMenu(this, (View)sender);

            Java.Lang.Reflect.Field field = popup.Class.GetDeclaredField("mPopup");
            field.Accessible = true;
            field.Get(popup);
            popup.Inflate(Resource.Menu.menu);
            popup.MenuItemClick += (s1, arg1) =>
            {
                Intent intent;

                switch (arg1.Item.ItemId)
                {
                    case (Resource.Id.nav_new):
                        intent = new Intent(this, typeof(ImageMemeActivity));
                        intent.AddFlags(ActivityFlags.ReorderToFront);
                        this.StartActivity(intent);
                        break;
                    case (Resource.Id.nav_hot):
                        intent = new Intent(this, typeof(CommunityMemesActivity));
                        intent.PutExtra("EXTRA_MEMES_MODE", "hot");
                        intent.AddFlags(ActivityFlags.ReorderToFront);
                        this.StartActivity(intent);
                        break;
                    case (Resource.Id.nav_newly_submitted):
                        intent = new Intent(this, typeof(CommunityMemesActivity));
                        intent.PutExtra("EXTRA_MEMES_MODE", "new");
                        intent.AddFlags(ActivityFlags.ReorderToFront);
                        this.StartActivity(intent);
                        break;
                    case (Resource.Id.nav_best):
                        intent = new Intent(this, typeof(CommunityMemesActivity));
                        intent.PutExtra("EXTRA_MEMES_MODE", "best");
                        intent.AddFlags(ActivityFlags.ReorderToFront);
                        this.StartActivity(intent);
                        break;
                    case (Resource.Id.nav_account):
                        this.RecreateActivity();
                        break;
                    case (Resource.Id.nav_settings):
                        intent = new Intent(this, typeof(SettingsActivity));
                        intent.AddFlags(ActivityFlags.ReorderToFront);
                        this.StartActivity(intent);
                        break;
                    case (Resource.Id.nav_bigbang):
                        Helper.OpenRateApp(this);
                        break;
                }
            };
            popup.Show();
        }
    }
}
