/*
 * Shows a paged feed of community memes in one of three modes (best, hot, new), with voting,
 * sharing, opening a meme owner's profile, uploading a picked image, and banner and interstitial
 * ads. SetUpAsync wires the views and handlers, and the spinner's selection triggers LoadMemes.
 * LoadMemes fetches page 0, rebuilds the pager adapter, loads the user's reactions and runs
 * PagerOnSelectedAsync for the first meme. PagerOnSelectedAsync reads communityMemesList and
 * userActionsList to update points, owner name and vote buttons. Near the end of the loaded memes
 * it fetches the next page and appends to both lists. Votes go through HandleUserActionUI, which
 * changes counts locally and moves ahead before calling the server.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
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
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Dmax.Dialog;
using ModernMemeMaker.Classes;
using ModernMemeMaker.Utils;
using Microsoft.WindowsAzure.Storage.Blob;

namespace ModernMemeMaker.Activities
{
    [Activity(Label = "Modern Memes", LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.Portrait)]
    public class NewCommunityMemesActivity : FragmentActivity
    {
        private ViewPager _mPager;
        /// <summary>
        /// The adapter keeps its own copy of the meme list, so it only sees changes after
        /// UpdateMemesList is called.
        /// </summary>
        private CommunityMemeFragmentAdapter _mPagerAdapter;

        private TextView _pointsTextView,
            _memeOwnerTextView;
        private Button _upvoteButton,
            _downvoteButton,
            _shareButton;
        private Spinner _memeCategorySpinner;
        private ImageButton _menuButton;

        /// <summary>
        /// The meme on the selected page. It is null until the first selection and is reset by
        /// LoadMemes, and ShareMeme does nothing while it is null.
        /// </summary>
        private CommunityMeme curCommunityMeme;
        /// <summary>
        /// Lowercase mode name, "best", "hot" or "new". It is passed to
        /// Helper.GetCommunityMemesFromMode and kept across recreation through the EXTRA_MEMES_MODE
        /// extra.
        /// </summary>
        private string _memesMode;
        /// <summary>
        /// Index of the last page fetched. LoadMemes resets it to 0, and GetNewMemesPageAsync
        /// increments it before each fetch.
        /// </summary>
        private int _curPage = 0;
        /// <summary>
        /// Set while a next-page fetch is in flight, so that selections during it don't start a
        /// second fetch.
        /// </summary>
        private bool _IsGettingNewPage;

        /// <summary>
        /// Loaded memes in pager order, so a pager position indexes this list directly.
        /// </summary>
        public List<CommunityMeme> communityMemesList;
        /// <summary>
        /// Reactions for the loaded memes, matched against memes by meme id.
        /// </summary>
        public List<UserAction> userActionsList;

        ImageButton _homeButton, _newMemeButton, _userProfileButton;

        private AdView _adView;
        private InterstitialAd _interstitialAd;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.newCommunityMemes);
            // The returned task is not awaited, so setup runs on the UI thread up to its first
            // await and OnCreate returns then.
            SetUpAsync();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The flag is set before recreating, so the new instance's OnResume sees it true and
            // does not recreate again.
            if (GlobalValues.logInProcessed == false)
            {
                GlobalValues.logInProcessed = true;
                RecreateActivity();
            }
        }
        void GetViews()
        {
            _memeOwnerTextView = FindViewById<TextView>(Resource.Id.memesOwnerName);
            
            _pointsTextView = FindViewById<TextView>(Resource.Id.pointsTextView);
            _mPager = FindViewById<ViewPager>(Resource.Id.memePager);
            _upvoteButton = FindViewById<Button>(Resource.Id.upvoteButton);
            _downvoteButton = FindViewById<Button>(Resource.Id.downvoteButton);
            _shareButton = FindViewById<Button>(Resource.Id.shareButton);

            _memeCategorySpinner = FindViewById<Spinner>(Resource.Id.memeCategorySpinner);
            _menuButton = FindViewById<ImageButton>(Resource.Id.menuButton);

            // The footer buttons are looked up inside the footer layout; the profile button has
            // the id addButton.
            View footerLayout = FindViewById<View>(Resource.Id.footerLayout);
            _homeButton = footerLayout.FindViewById<ImageButton>(Resource.Id.homeButton);
            _newMemeButton = footerLayout.FindViewById<ImageButton>(Resource.Id.newMemeButton);
            _userProfileButton = footerLayout.FindViewById<ImageButton>(Resource.Id.addButton);

            _adView = FindViewById<AdView>(Resource.Id.adView);
        }

        async Task SetUpAsync()
        {
            GetViews();

            AdRequest request = new AdRequest.Builder().AddTestDevice("YOUR_TEST_DEVICE_ID").Build();
            _adView.LoadAd(request);

            _interstitialAd = new InterstitialAd(this);
            _interstitialAd.AdUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
            _interstitialAd.LoadAd(new AdRequest.Builder().AddTestDevice("YOUR_TEST_DEVICE_ID").Build());
            // The listener reloads the interstitial after each close, because a shown interstitial
            // is not shown again.
            _interstitialAd.AdListener = new InterstitialAdListener(this);

            _homeButton.Click += delegate
            {
                // The activity is SingleTask, so if an instance already exists in the task it is
                // brought forward rather than a second one created.
                Intent intent = new Intent(this, typeof(NewCommunityMemesActivity));
                StartActivity(intent);
            };
            _newMemeButton.Click += delegate
            {
                Intent intent = new Intent(this, typeof(NewSelectImageActivity));
                StartActivity(intent);
            };
            _userProfileButton.Click += delegate
            {
                Intent intent = new Intent(this, typeof(NewUserProfileActivity));
                StartActivity(intent);
            };

            // When offline, setup stops here after showing the message, before the pager adapter
            // and spinner are set up, so no memes load.
            if (!Helper.IsConnected())
            {
                NotAvailable("No internet connection");
                return;
            }

            AzureStorage.Initialize();

            // Without a mode extra the feed opens in "best".
            if (string.IsNullOrEmpty(Intent.GetStringExtra("EXTRA_MEMES_MODE")))
            {
                _memesMode = "best";
            }
            else
            {
                _memesMode = Intent.GetStringExtra("EXTRA_MEMES_MODE");
            }

            _pointsTextView.Visibility = ViewStates.Visible;
            _memeOwnerTextView.Visibility = ViewStates.Visible;
            _memeOwnerTextView.Click += OpenUserProfile;

            // Keeps five pages on each side of the current one alive, so nearby memes are already
            // built when swiped to.
            _mPager.OffscreenPageLimit = 5;
            _mPager.PageSelected += PagerOnSelectedAsync;

            _mPagerAdapter = new CommunityMemeFragmentAdapter(SupportFragmentManager);
            _mPager.Adapter = _mPagerAdapter;

            _upvoteButton.Click += UpvoteButtonOnClickAsync;

            _downvoteButton.Click += DownvoteButtonOnClickAsync;

            _shareButton.Click += delegate
            {
                ShareMeme();
            };

            string[] memeCategory = new string[] { "Best", "Hot", "New" };
            var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, memeCategory);
            _memeCategorySpinner.Adapter = adapter;
            // The first selection loads the mode that the screen was started with.
            _memeCategorySpinner.SetSelection(Array.FindIndex(memeCategory, c => c.ToLower() == _memesMode));
            // Reselecting a category reloads from page 0 in that mode. For example, position 2
            // sets the mode to "new". When offline the selection is ignored and the current memes
            // stay.
            _memeCategorySpinner.ItemSelected += (async (sender, args) =>
            {
                if (!Helper.IsConnected())
                    return;

                _memesMode = memeCategory[args.Position].ToLower();
                await LoadMemes();
            });

            // Underlines the owner name, which opens that user's profile when tapped.
            _memeOwnerTextView.PaintFlags = _memeOwnerTextView.PaintFlags | PaintFlags.UnderlineText;
            _menuButton.Click += (sender, args) =>
            {
                ShowMenu(sender);
            };
        }

        private void ShowMenu(object parentView)
        {
            // The popup is anchored to the tapped menu button.
            PopupMenu popup = new PopupMenu(this, (View)parentView);

            Java.Lang.Reflect.Field field = popup.Class.GetDeclaredField("mPopup");
            field.Accessible = true;
            field.Get(popup);

            // Only the menu_reset_password item is handled, and it runs the upload flow in
            // UploadMemeAsync.
            popup.Inflate(Resource.Menu.menu_main);
            popup.MenuItemClick += delegate (object s1, PopupMenu.MenuItemClickEventArgs arg1)
            {
                switch (arg1.Item.ItemId)
                {
                    case Resource.Id.menu_reset_password:
                        UploadMemeAsync();
                        break;
                }
            };

            popup.Show();
        }

        async Task LoadMemes()
        {
            SpotsDialog dialog = Helper.CreateProgressDialog(this, "Loading memes...");
            Helper.ShowProgressDialog(dialog);

            // Stored login info is checked before memes and reactions are fetched.
            await Helper.CheckStoredLogInInfoAsync(this);

            curCommunityMeme = null;
            _curPage = 0;

            communityMemesList = new List<CommunityMeme>();
            // The empty list created on the previous line is replaced by the fetched page 0.
            communityMemesList = await Helper.GetCommunityMemesFromMode(_memesMode, _curPage, GlobalValues.amountMemesPerPage);

            // On an empty result the dialog is closed and the message shown, and the pager keeps
            // whatever it showed before.
            if (communityMemesList.Count == 0)
            {
                Helper.DismissProgressDialog(dialog);
                NotAvailable("Error fetching memes, please try again later");
                return;
            }

            // Detaching and reattaching the adapter makes the pager rebuild its pages from the new
            // list, starting at the first.
            _mPager.Adapter = null;
            _mPagerAdapter.UpdateMemesList(communityMemesList);
            _mPager.Adapter = _mPagerAdapter;

            userActionsList = new List<UserAction>();
            // Replaces the empty list set just above with the server's reactions for every loaded
            // meme.
            await GetUserReactionsAsync();

            // The pager does not raise PageSelected for its initial page, so the handler is called
            // directly to fill in the first meme's points, owner and button states.
            PagerOnSelectedAsync(null, new ViewPager.PageSelectedEventArgs(0));

            Helper.DismissProgressDialog(dialog);
        }

        public void RecreateActivity()
        {
            // Keeps the current mode across recreation.
            RecreateActivity(_memesMode);
        }

        private void RecreateActivity(string mode)
        {
            Intent intent = new Intent(this, typeof(NewCommunityMemesActivity));
            intent.PutExtra("EXTRA_MEMES_MODE", mode);
            // The current instance is finished before the new one starts, so only one copy of the
            // feed remains.
            Finish();
            StartActivity(intent);
        }

        /// <summary>
        /// Needs a connection and a meme at the current position. A logged-out user gets a
        /// stored-login attempt. If that succeeds the screen is recreated to reload with the user's
        /// reactions; otherwise the login dialog receives the meme and "upvote".
        /// </summary>
        private async void UpvoteButtonOnClickAsync(object sender, EventArgs e)
        {
            if (!Helper.IsConnected())
            {
                Toast.MakeText(this, "No internet connection!", ToastLength.Short).Show();
                return;
            }

            if (communityMemesList?.ElementAtOrDefault(_mPager.CurrentItem) == null)
                return;

            if (!Helper.IsLoggedIn())
            {
                SpotsDialog dialog = Helper.CreateProgressDialog(this, "Logging in...");
                Helper.ShowProgressDialog(dialog);
                await Helper.CheckStoredLogInInfoAsync(this);
                Helper.DismissProgressDialog(dialog);

                if (GlobalValues.loggedInUser != null)
                    RecreateActivity();
                else
                    Helper.CallLoginDialog(this, communityMemesList[_mPager.CurrentItem], "upvote");
            }
            else
            {
                await HandleUserActionUI(communityMemesList[_mPager.CurrentItem], "upvote");
            }
        }

        /// <summary>
        /// Voting the same way twice returns early with no change. Switching a vote removes the old
        /// action and undoes its count. For example, an earlier downvote followed by an upvote
        /// lowers Downvotes by 1, raises Upvotes by 1 and stores a new upvote action. It needs
        /// GlobalValues.loggedInUser to be set.
        /// </summary>
        public async Task HandleUserActionUI(CommunityMeme meme, string actionText)
        {
            var userAction = userActionsList.Find(x => x.CommunityMemeId == meme.Id && x.UserId == GlobalValues.loggedInUser.Id);

            if (userAction != null && userAction.ActionText == actionText)
                return;

            // When there was no earlier action, userAction is null and this removes nothing.
            userActionsList.Remove(userAction);
            // The replaced vote is undone here too, as the server undoes it.
            if (userAction?.ActionText == "upvote") meme.Upvotes -= 1;
            else if (userAction?.ActionText == "downvote") meme.Downvotes -= 1;

            if (actionText.Equals("upvote"))
            {
                meme.Upvotes += 1;
                userActionsList.Add(new UserAction(GlobalValues.loggedInUser.Id, actionText, meme.Id));
                // The current page is refreshed with the new count and button state. This matters
                // on the last meme, where the pager does not advance and no new selection
                // refreshes it.
                PagerOnSelectedAsync(null, new ViewPager.PageSelectedEventArgs(_mPager.CurrentItem));

                if (_mPager.CurrentItem != communityMemesList.Count - 1)
                    _mPager.CurrentItem++;

                // The screen already shows the vote before the server call is awaited.
                await RestService.Upvote(meme, GlobalValues.loggedInUser);
            }
            else if (actionText.Equals("downvote"))
            {
                meme.Downvotes += 1;
                userActionsList.Add(new UserAction(GlobalValues.loggedInUser.Id, actionText, meme.Id));
                PagerOnSelectedAsync(null, new ViewPager.PageSelectedEventArgs(_mPager.CurrentItem));

                if (_mPager.CurrentItem != communityMemesList.Count - 1)
                    _mPager.CurrentItem++;

                await RestService.Downvote(meme, GlobalValues.loggedInUser);
            }
        }

        /// <summary>
        /// Same flow as the upvote handler, with "downvote" as the action.
        /// </summary>
        private async void DownvoteButtonOnClickAsync(object sender, EventArgs e)
        {
            if (!Helper.IsConnected())
            {
                Toast.MakeText(this, "No internet connection!", ToastLength.Short).Show();
                return;
            }

            if (communityMemesList?.ElementAtOrDefault(_mPager.CurrentItem) == null)
                return;

            if (!Helper.IsLoggedIn())
            {
                SpotsDialog dialog = Helper.CreateProgressDialog(this, "Logging in...");
                Helper.ShowProgressDialog(dialog);
                await Helper.CheckStoredLogInInfoAsync(this);
                Helper.DismissProgressDialog(dialog);

                if (GlobalValues.loggedInUser != null)
                    RecreateActivity();
                else
                    Helper.CallLoginDialog(this, communityMemesList[_mPager.CurrentItem], "downvote");
            }
            else
            {
                await HandleUserActionUI(communityMemesList[_mPager.CurrentItem], "downvote");
            }
        }

        void NotAvailable(string message)
        {
            // Messages are shown in the owner-name text view, since the feed has no separate
            // status view.
            _memeOwnerTextView.Text = message;
            _memeOwnerTextView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// For example, 7 upvotes and 3 downvotes give "+4 points", 2 and 5 give "-3 points", and
        /// equal counts give "0 points". A null meme hides the text.
        /// </summary>
        void SetPointsText(CommunityMeme meme)
        {
            if (meme == null)
            {
                _pointsTextView.Visibility = ViewStates.Invisible;
                return;
            }

            int points = meme.Upvotes - meme.Downvotes;
            _pointsTextView.Text = "";

            if (points > 0)
                _pointsTextView.Text = "+";

            _pointsTextView.Text += points.ToString() + " points";
            _pointsTextView.Visibility = ViewStates.Visible;
        }
        void SetMemeOwnerText(CommunityMeme meme)
        {
            if (meme == null)
            {
                _memeOwnerTextView.Visibility = ViewStates.Invisible;
                return;
            }

            _memeOwnerTextView.Text = meme.OwnerUsername;
            _memeOwnerTextView.Visibility = ViewStates.Visible;
        }

        public async Task GetUserReactionsAsync()
        {
            // Asks the server for reactions to every loaded meme's id and replaces the whole list
            // with the result.
            userActionsList = await RestService.GetUserActionsFromMemesIdList(communityMemesList.Select(e => e.Id).ToList());
        }

        /// <summary>
        /// The action is matched by meme id alone. An action text other than "upvote" or "downvote"
        /// leaves the button images as they were.
        /// </summary>
        void CheckIfUserHasReacted(CommunityMeme meme)
        {
            var action = userActionsList.FirstOrDefault(e => e.CommunityMemeId == meme.Id);

            if (action != null)
            {
                if (action.ActionText.Equals("downvote"))
                {
                    _downvoteButton.SetBackgroundResource(Resource.Mipmap.icon_downvote_pressed);
                    _upvoteButton.SetBackgroundResource(Resource.Mipmap.icon_upvote_nonpressed);
                }
                else if (action.ActionText.Equals("upvote"))
                {
                    _downvoteButton.SetBackgroundResource(Resource.Mipmap.icon_downvote_nonpressed);
                    _upvoteButton.SetBackgroundResource(Resource.Mipmap.icon_upvote_pressed);
                }
            }
            else
            {
                _downvoteButton.SetBackgroundResource(Resource.Mipmap.icon_downvote_nonpressed);
                _upvoteButton.SetBackgroundResource(Resource.Mipmap.icon_upvote_nonpressed);
            }
        }

        /// <summary>
        /// Runs both as the pager's PageSelected handler and as a direct call after loading and
        /// voting.
        /// </summary>
        private async void PagerOnSelectedAsync(object sender, ViewPager.PageSelectedEventArgs e)
        {
            if (communityMemesList.Count >= e.Position)
            {
                // Every selection counts toward memesSeen. The interstitial is shown only when it
                // is loaded, Helper.ShouldShowInterstitial allows it and more than 5 selections
                // have passed, for example on the sixth, and then the counter restarts at 0.
                GlobalValues.memesSeen++;
                if (_interstitialAd.IsLoaded && Helper.ShouldShowInterstitial() && GlobalValues.memesSeen > 5)
                {
                    GlobalValues.memesSeen = 0;
                    _interstitialAd.Show();
                }
                curCommunityMeme = communityMemesList[e.Position];
                // RestService.Visualize is given the meme id and is not awaited.
                RestService.Visualize(curCommunityMeme.Id);

                SetPointsText(curCommunityMeme);
                SetMemeOwnerText(curCommunityMeme);
                CheckIfUserHasReacted(curCommunityMeme);
            }

            // Prefetch threshold: with 10 memes loaded, (10 - 1) * 0.7 = 6.3, so reaching position
            // 7 or later fetches the next page unless a fetch is already running.
            if (e.Position >= (communityMemesList.Count - 1) * 0.7 && !_IsGettingNewPage)
                await GetNewMemesPageAsync();
        }

        /// <summary>
        /// An empty page appends nothing, and the next qualifying selection requests the following
        /// page number. Reactions for the new memes are only fetched when logged in.
        /// </summary>
        private async Task GetNewMemesPageAsync()
        {
            _IsGettingNewPage = true;

            _curPage++;
            var list = await Helper.GetCommunityMemesFromMode(_memesMode, _curPage, GlobalValues.amountMemesPerPage);
            communityMemesList.AddRange(list);
            _mPagerAdapter.UpdateMemesList(communityMemesList);

            if (Helper.IsLoggedIn())
                userActionsList.AddRange(await RestService.GetUserActionsFromMemesIdList(list.Select(e => e.Id).ToList()));

            _IsGettingNewPage = false;
        }
        /// <summary>
        /// Builds one fragment per meme from its own copy of the list.
        /// </summary>
        private class CommunityMemeFragmentAdapter : FragmentStatePagerAdapter
        {
            private List<CommunityMeme> _memesList = new List<CommunityMeme>();

            public CommunityMemeFragmentAdapter(Android.Support.V4.App.FragmentManager fm) : base(fm)
            {
            }

            public void UpdateMemesList(List<CommunityMeme> memesList)
            {
                // The list is cleared and copied rather than kept by reference, so the caller's
                // later changes appear only on the next update.
                _memesList.Clear();
                _memesList.AddRange(memesList);

                NotifyDataSetChanged();
            }

            public override int Count
            {
                get
                {
                    if (_memesList == null) return 0;

                    return _memesList.Count;
                }
            }

            /// <summary>
            /// Returning PositionNone for every page makes the pager drop and recreate all pages on
            /// each NotifyDataSetChanged, so updated lists never show stale fragments.
            /// </summary>
            public override int GetItemPosition(Java.Lang.Object @object)
            {
                return PositionNone;
            }

            public override Android.Support.V4.App.Fragment GetItem(int position)
            {
                return CommunityMemeFragment.NewInstance(_memesList[position]);
            }
        }

        void OpenUserProfile(object sender, EventArgs e)
        {
            // Also returns when no meme is loaded at the current position.
            if (_mPager == null)
                return;

            if (communityMemesList?.ElementAtOrDefault(_mPager.CurrentItem) == null)
                return;

            Intent intent = new Intent(this, typeof(NewUserProfileActivity));
            // The profile screen receives the owner's id and username as extras.
            intent.PutExtra("EXTRA_USERPROFILE_ID", communityMemesList[_mPager.CurrentItem].OwnerId);
            intent.PutExtra("EXTRA_USERPROFILE_NAME", communityMemesList[_mPager.CurrentItem].OwnerUsername);
            StartActivity(intent);
        }

        /// <summary>
        /// Uses the same login handling as voting. When no stored login succeeds, the login dialog
        /// is opened without a meme, and logged-in users go straight to the gallery picker.
        /// </summary>
        async void UploadMemeAsync()
        {
            if (!Helper.IsConnected())
            {
                Toast.MakeText(this, "No internet connection!", ToastLength.Short).Show();
                return;
            }

            if (!Helper.IsLoggedIn())
            {
                SpotsDialog dialog = Helper.CreateProgressDialog(this, "Logging in...");
                Helper.ShowProgressDialog(dialog);
                await Helper.CheckStoredLogInInfoAsync(this);
                Helper.DismissProgressDialog(dialog);

                if (GlobalValues.loggedInUser != null)
                    RecreateActivity();
                else
                    Helper.CallLoginDialog(this);
            }
            else
                OpenGallerySelectMeme();
        }
        void OpenGallerySelectMeme()
        {
            Intent = new Intent();
            Intent.SetType("image/*");
            Intent.SetAction(Intent.ActionGetContent);
            Intent.PutExtra(Intent.ExtraLocalOnly, true);
            // The picked image comes back through OnActivityResult under the PickImageId request
            // code.
            StartActivityForResult(Intent.CreateChooser(Intent, "Select Image"), (int)ActivityIdEnum.PickImageId);
        }

        /// <summary>
        /// Downloads the current meme's file from Azure storage and decodes it to a bitmap. It
        /// saves it through ImageMeme.Save, then shares the saved path through a FileProvider URI
        /// whose authority is the package name plus ".fileprovider". Any exception along the way
        /// ends in a toast.
        /// </summary>
        async Task ShareMeme()
        {
            if (curCommunityMeme == null)
                return;

            try
            {
                byte[] fileBytes = await AzureStorage.DownloadFileAsync(curCommunityMeme.FileName);

                ImageMeme meme = new ImageMeme();
                meme.memeBitmap = AzureStorage.GetBitmapFromBytes(fileBytes);

                meme.Save();

                Java.IO.File file = new Java.IO.File(meme.lastSavedPath);
                var uri = FileProvider.GetUriForFile(this, $"{ApplicationContext.PackageName}.fileprovider", file);

                var sharingIntent = Helper.CreateShareIntent(uri);

                StartActivity(Intent.CreateChooser(sharingIntent, "Share meme via"));
            }
            catch (Exception)
            {
                Toast.MakeText(this, "Unknown error while sharing, sorry", ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Holds the activity so it can reload that activity's interstitial after a close.
        /// </summary>
        private class InterstitialAdListener : AdListener
        {
            NewCommunityMemesActivity that;

            public InterstitialAdListener(NewCommunityMemesActivity communityMemesActivity)
            {
                that = communityMemesActivity;
            }

            public override void OnAdClosed()
            {
                // Records when the interstitial was closed, then requests a fresh ad for the next
                // showing.
                GlobalValues.lastInterstitialShown = System.DateTime.Now;
                that._interstitialAd.LoadAd(new AdRequest.Builder().AddTestDevice("YOUR_TEST_DEVICE_ID").Build());
            }
        }

        /// <summary>
        /// Only a successful PickImageId result with data is handled; other results are ignored.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == (int)ActivityIdEnum.PickImageId && resultCode == Result.Ok && data != null)
            {
                try
                {
                    // A null path means the picked image has no local file, and the upload stops
                    // with a toast.
                    if (Helper.GetPathToMedia(ApplicationContext, data.Data) == null)
                    {
                        Toast.MakeText(this, "Error! Try using images that are stored locally!", ToastLength.Short).Show();
                        return;
                    }

                    ImageMeme meme = new ImageMeme();
                    meme.imageUri = data.Data;
                    // A reduced-size bitmap is loaded. If it can't be decoded the upload stops.
                    meme.memeBitmap = Helper.GetSmallBitmapFromUri(this, meme.imageUri);

                    if (meme.memeBitmap == null)
                    {
                        Toast.MakeText(this, "Error! Could not open file!", ToastLength.Short).Show();
                        return;
                    }

                    meme.lastSavedPath = Helper.GetPathToMedia(ApplicationContext, meme.imageUri);

                    SpotsDialog dialog = Helper.CreateProgressDialog(this, "Uploading...");
                    Helper.ShowProgressDialog(dialog);
                    // The progress dialog stays up while the upload is awaited. Any exception from
                    // the steps above ends in the same error toast.
                    await meme.UploadAsyncFromBitmap(this);
                    Helper.DismissProgressDialog(dialog);
                }
                catch (Exception)
                {
                    Toast.MakeText(this, "Error! Image is not stored locally or is too big!", ToastLength.Short).Show();
                }
            }
        }
    }
}
