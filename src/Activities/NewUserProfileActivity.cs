/*
 * Shows a user profile: name, rank and points, vote totals, and a pager of that user's accepted
 * community memes, plus a banner ad. When EXTRA_USERPROFILE_ID is -1 or absent, it shows the
 * logged-in user's profile and first tries a stored login if needed. Otherwise it shows the user
 * whose id and name came in the intent from the top-10 dialog. To switch profiles, the activity
 * finishes and restarts with its own intent and changed extras. The pager adapter reads
 * _userProfile, so it is attached only after the profile has loaded.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using ModernMemeMaker.Classes;
using ModernMemeMaker.Utils;
using System;

namespace ModernMemeMaker.Activities
{
    /// <summary>
    /// NoHistory: the activity is finished as soon as the user navigates away, so it is not kept in
    /// the back stack.
    /// </summary>
    [Activity(Label = "Modern Memes",
        ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = Android.Content.PM.LaunchMode.SingleTop,
        NoHistory = true)]
    public class NewUserProfileActivity : FragmentActivity
    {
        private ViewPager _mPager;

        private TextView _userNameTextView, _rankTextView, _upvotesTextView,
            _downvotesTextView, _acceptedMemesTextView;
        private Button _logInButton;
        private ImageButton _menuButton;
        private ImageButton _homeButton, _newMemeButton, _userProfileButton;

        /// <summary>
        /// Set by LoadUserData; the pager adapter and page handler read it, so both are attached
        /// only once it is non-null.
        /// </summary>
        private UserProfileWrapper _userProfile;
        /// <summary>
        /// Stays 0 until LoadUserData picks an id.
        /// </summary>
        private int _userId;
        private AdView _adView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.NewActivity_UserProfile);

            SetUp();

        }

        private void SetUp()
        {
            GetViews();

            // The banner loads even when the connectivity check below stops the profile load.
            AdRequest adRequest = new AdRequest.Builder().AddTestDevice("YOUR_TEST_DEVICE_ID").Build();
            _adView.LoadAd(adRequest);

            _homeButton.Click += (sender, args) =>
            {
                Intent intent = new Intent(this, typeof(NewCommunityMemesActivity));
                StartActivity(intent);
            };

            _newMemeButton.Click += (sender, args) =>
            {
                Intent intent = new Intent(this, typeof(NewSelectImageActivity));
                StartActivity(intent);
            };

            _userProfileButton.Click += (sender, args) =>
            {
                // Restarts only when a profile is loaded and it is not the logged-in user's. With
                // _userId 0 nothing happens. With no logged-in user, the null-conditional gives
                // null, so the inequality is true for any loaded id.
                if(_userId != 0 && _userId != GlobalValues.loggedInUser?.Id) // come from other user profile
                {
                    RecreateActivity();
                }
            };

            // When offline only this message is shown; LoadUserData never runs and _userProfile
            // stays null.
            if (!Helper.IsConnected())
            {
                _userNameTextView.Text = "No internet connection";
                return;
            }

            LoadUserData();
        }

        /// <summary>
        /// parentView is the clicked menu button, passed as the sender and used as the popup's
        /// anchor.
        /// </summary>
        private void ShowMenu(object parentView)
        {
            PopupMenu menu = new PopupMenu(this, (View)parentView);
            Java.Lang.Reflect.Field field = menu.Class.GetDeclaredField("mPopup");
            field.Accessible = true;
            field.Get(menu);
            menu.Inflate(Resource.Menu.MenuItems);

            menu.MenuItemClick += (s1, arg1) =>
            {
                int id = arg1.Item.ItemId;
                if (id == Resource.Id.Menu_LogoutButton)
                {
                    // logout button was selected
                    Helper.LogOut();
                    // Restarting with id -1 runs the own-profile branch again under the new login
                    // state.
                    RecreateActivity();
                }
            };

            menu.Show();
        }

        private async void LoadUserData()
        {
            string userName;

            // -1 is both the default for a missing extra and the value RecreateActivity sets
            // explicitly, so both cases take this branch.
            if (this.Intent.GetIntExtra("EXTRA_USERPROFILE_ID", -1) == -1) // clicked own user profile
            {
                if (Helper.IsLoggedIn())
                {
                    _userId = GlobalValues.loggedInUser.Id;
                    userName = GlobalValues.loggedInUser.Username;
                }
                else
                {
                    // log in with stored log in info
                    var logInDialog = Helper.CreateProgressDialog(this, "Logging in...");
                    Helper.ShowProgressDialog(logInDialog);

                    // Whether the stored login worked is read afterwards from
                    // GlobalValues.loggedInUser.
                    await Helper.CheckStoredLogInInfoAsync(this);

                    Helper.DismissProgressDialog(logInDialog);

                    if (GlobalValues.loggedInUser != null)
                    {
                        _userId = GlobalValues.loggedInUser.Id;
                        userName = GlobalValues.loggedInUser.Username;
                    }
                    else
                    {
                        // user is not logged in, show login button
                        FindViewById<RelativeLayout>(Resource.Id.UserProfile_LoadedResultsLayout).Visibility = ViewStates.Invisible;
                        FindViewById<RelativeLayout>(Resource.Id.UserProfile_NoResultsLayout).Visibility = ViewStates.Visible;
                        // Returns before any profile request; the login button is the only way
                        // forward from here.
                        FindViewById<Button>(Resource.Id.UserProfile_LogInButton).Click += LogIn;
                        return;
                    }
                }

                // show menu button
                if (Helper.IsLoggedIn())
                {
                    _menuButton.Visibility = ViewStates.Visible;
                    _menuButton.Click += (object sender, EventArgs args) =>
                    {
                        ShowMenu(sender);
                    };
                }
            }
            else // came from top 10 from other person
            {
                // This branch runs only when the extra is present and not -1, so the default of 1
                // is never used.
                _userId = this.Intent.GetIntExtra("EXTRA_USERPROFILE_ID", 1);
                userName = this.Intent.GetStringExtra("EXTRA_USERPROFILE_NAME");
            }

            // load user profile

            var dialog = Helper.CreateProgressDialog(this, "Loading profile...");
            Helper.ShowProgressDialog(dialog);

            // A null result is treated as a missing user, and the pager is never set up.
            _userProfile = await RestService.GetUserProfile(_userId);
            if (_userProfile == null)
            {
                Helper.DismissProgressDialog(dialog);
                _userNameTextView.Text = "User not found";
                return;
            }

            // The displayed name comes from the login or the intent, not from the fetched profile.
            _userProfile.UserName = userName;

            _mPager = FindViewById<ViewPager>(Resource.Id.UserProfile_ViewPager);
            // The adapter is created after _userProfile is set because its Count and GetItem read
            // that profile.
            _mPager.Adapter = new CommunityMemeFragmentAdapter(this.SupportFragmentManager, this);
            // Keeps up to five pages on each side of the current one alive.
            _mPager.OffscreenPageLimit = 5;
            _mPager.PageSelected += PagerOnSelectedAsync;

            _userNameTextView.Text = _userProfile.UserName;

            // The underline flag is OR'd in so the existing paint flags stay; tapping this text
            // opens the top-10 dialog.
            _rankTextView.PaintFlags = _rankTextView.PaintFlags | PaintFlags.UnderlineText;
            _rankTextView.Text = "Ranked #" + _userProfile.Rank +
                " with " + _userProfile.Points + " points and:";
            _rankTextView.Click += ShowTop10UserProfilesAsync;

            _upvotesTextView.Text = _userProfile.TotalUpvotes + " upvotes";
            _downvotesTextView.Text = _userProfile.TotalDownvotes + " downvotes";
            _acceptedMemesTextView.Text = _userProfile.communityMemes.Count + " accepted memes";
            // A colon is added only when memes follow, e.g. "3 accepted memes:" but "0 accepted
            // memes".
            _acceptedMemesTextView.Text += _userProfile.communityMemes.Count > 0 ? ":" : "";

            Helper.DismissProgressDialog(dialog);
        }

        /// <summary>
        /// The list is fetched into the adapter before the dialog is built, so the dialog opens
        /// already filled.
        /// </summary>
        private async void ShowTop10UserProfilesAsync(object sender, EventArgs e)
        {
            var dialog = Helper.CreateProgressDialog(this, "Loading top 10...");
            Helper.ShowProgressDialog(dialog);

            var adapter = new Top10UsersAdapter(this);
            await adapter.GetTop10UsersAsync();

            AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(this);
            dialogBuilder.SetTitle("Top 10 users");
            // An empty click callback is passed here; selection is handled through the dialog's
            // ListView below.
            dialogBuilder.SetAdapter(adapter, (obj, args) => { }); // handle clicked later

            AlertDialog alert = dialogBuilder.Create();
            alert.ListView.ItemClick += (s, ev) =>
            {
                if (adapter != null && adapter.userList != null)
                {
                    alert.Dismiss();

                    // Reuses this activity's own intent, so other extras carry over. Each user
                    // entry's Key is the id and its Value is the name, and finishing then starting
                    // reloads the profile for that user.
                    Intent intent = Intent;
                    intent.PutExtra("EXTRA_USERPROFILE_ID", adapter.userList[ev.Position].Key);
                    intent.PutExtra("EXTRA_USERPROFILE_NAME", adapter.userList[ev.Position].Value);
                    Finish();
                    StartActivity(intent);
                }
            };

            Helper.DismissProgressDialog(dialog);
            alert.Show();
        }

        private void PagerOnSelectedAsync(object sender, ViewPager.PageSelectedEventArgs e)
        {
            // Reports the selected page's meme id to RestService.Visualize.
            if(_userProfile.communityMemes.Count >= e.Position)
            {
                RestService.Visualize(_userProfile.communityMemes[e.Position].Id);
            }
        }

        private void LogIn(object sender, EventArgs eventArgs)
        {
            Helper.CallLoginDialog(this, 1);
        }

        /// <summary>
        /// Restarts with the same intent and id -1, which makes LoadUserData take the own-profile
        /// branch.
        /// </summary>
        public void RecreateActivity()
        {
            Intent intent = Intent;
            intent.PutExtra("EXTRA_USERPROFILE_ID", -1);
            Finish();
            StartActivity(intent);
        }

        private void GetViews()
        {
            // _mPager is looked up here and again in LoadUserData before its adapter is attached.
            _mPager = FindViewById<ViewPager>(Resource.Id.UserProfile_ViewPager);
            _userNameTextView = FindViewById<TextView>(Resource.Id.UserProfile_UserNameTextView);
            _rankTextView = FindViewById<TextView>(Resource.Id.UserProfile_RankTextView);
            _upvotesTextView = FindViewById<TextView>(Resource.Id.UserProfile_UpvotesTextView);
            _downvotesTextView = FindViewById<TextView>(Resource.Id.UserProfile_DownvotesTextView);
            _acceptedMemesTextView = FindViewById<TextView>(Resource.Id.UserProfile_AcceptedMemesTextView);
            _logInButton = FindViewById<Button>(Resource.Id.UserProfile_LogInButton);
            _menuButton = FindViewById<ImageButton>(Resource.Id.UserProfile_MenuButton);
            View toolbar = FindViewById<View>(Resource.Id.Captionmage_Include_Toolbar);
            _homeButton = toolbar.FindViewById<ImageButton>(Resource.Id.NavToolbar_HomeButton);
            _newMemeButton = toolbar.FindViewById<ImageButton>(Resource.Id.NavToolbar_NewMemeButton);
            _userProfileButton = toolbar.FindViewById<ImageButton>(Resource.Id.NavToolbar_UserProfileButton);
            _adView = FindViewById<AdView>(Resource.Id.UserProfile_AdView);
        }

        /// <summary>
        /// One CommunityMemeFragment per accepted meme; FragmentStatePagerAdapter may destroy
        /// off-screen fragments and keep only their saved state.
        /// </summary>
        class CommunityMemeFragmentAdapter : FragmentStatePagerAdapter
        {
            NewUserProfileActivity that;

            public CommunityMemeFragmentAdapter(Android.Support.V4.App.FragmentManager fm, NewUserProfileActivity that) : base(fm)
            {
                this.that = that;
            }

            public override int Count
            {
                get
                {
                    return that._userProfile.communityMemes.Count;
                }
            }

            public override Android.Support.V4.App.Fragment GetItem(int position)
            {
                return CommunityMemeFragment.NewInstance(that._userProfile.communityMemes[position]);
            }
        }
    }
}
