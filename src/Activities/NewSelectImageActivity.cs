/*
 * Lets the user choose a source image for a new meme and passes it on to the next screen. On API
 * 23 and later it first checks the permissions in GlobalValues.permissionsNeeded, and requests
 * them if needed. SetUp runs only after they are granted, so every view field stays null until
 * then. SetUp wires up the image grid, the source spinner, a search bar and the bottom navigation.
 * These handlers share one local adapter variable, which the spinner replaces whenever the source
 * changes. A chosen item goes to the caption screen for built-in images and to the crop screen
 * otherwise, while the spinner's third option opens the system picker, whose result arrives in
 * OnActivityResult.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using ModernMemeMaker.Utils;
using Android.Provider;
using Android.Content.PM;
using ModernMemeMaker.Classes;
using Android.Database;
using Android.Gms.Ads;
using static Android.Provider.MediaStore.Images;

namespace ModernMemeMaker.Activities
{
    [Activity(Label = "Modern Memes", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class NewSelectImageActivity : Activity
    {

        private Spinner _imageOriginSpinner;
        private GridView _imageSelectionGridView;
        private ImageView _imagePreviewImageView;
        private TextView _nextTextView;
        private RelativeLayout _imageOriginLayout;
        private LinearLayout _searchLayout;
        private ImageButton _searchButton;
        private ImageButton _closeSearchButton;
        private EditText _searchEditText;
        private ImageButton _homeButton;
        private ImageButton _newMemeButton;
        private ImageButton _userProfileButton;
        private AdView _adView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The window feature has to be requested before SetContentView adds content, or
            // Android throws.
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.NewActivitySelectImage);
            // Below API 23 (M), permissions are granted at install time, so setup can start at
            // once.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                SetUp();
            else
                TryGetPermissions();
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        private void TryGetPermissions()
        {
            // Every needed permission is checked, and if any one is missing, all of them are
            // requested together; the answer arrives in OnRequestPermissionsResult.
            bool grantedAll = true;
            foreach (string perm in GlobalValues.permissionsNeeded)
                if (CheckSelfPermission(perm) != Permission.Granted)
                    grantedAll = false;
            if (grantedAll)
                SetUp();
            else
                RequestPermissions(GlobalValues.permissionsNeeded, GlobalValues.requestPermissionsId);
        }

        /// <summary>
        /// requestPermissionsId is the request code passed in TryGetPermissions. Any denial shows a dialog
        /// that can't be dismissed and only closes the screen.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode != GlobalValues.requestPermissionsId)
                return;
            bool granted = true;
            // If grantResults is empty, granted stays true and SetUp runs.
            foreach (Permission p in grantResults)
                if (p != Permission.Granted)
                    granted = false;
            if (granted)
                SetUp();
            else
            {
                AlertDialog alert = new AlertDialog.Builder(this).Create();
                alert.SetMessage("App can't start without permissions! :(");
                alert.SetCancelable(false);
                alert.SetCanceledOnTouchOutside(false);
                alert.SetButton("OK", delegate { Finish(); });
                alert.Show();
            }
        }

        public override void OnBackPressed()
        {
            // While the search bar is open, Back closes it through the close button's handler
            // instead of leaving the screen.
            if (_searchLayout.Visibility == ViewStates.Visible)
                _closeSearchButton.PerformClick();
            else
                base.OnBackPressed();
        }

        private void GetViews()
        {
            _imageOriginSpinner = FindViewById<Spinner>(Resource.Id.imageOriginSpinner);
            _imageSelectionGridView = FindViewById<GridView>(Resource.Id.imageSelectionGridView);
            _imagePreviewImageView = FindViewById<ImageView>(Resource.Id.imagePreviewImageView);
            _nextTextView = FindViewById<TextView>(Resource.Id.NextTextView);
            _searchButton = FindViewById<ImageButton>(Resource.Id.searchButton);
            _imageOriginLayout = FindViewById<RelativeLayout>(Resource.Id.imageOriginLayout);
            _searchLayout = FindViewById<LinearLayout>(Resource.Id.searchLayout);
            _closeSearchButton = FindViewById<ImageButton>(Resource.Id.closeSearchButton);
            _searchEditText = FindViewById<EditText>(Resource.Id.searchEditText);
            // The three navigation buttons are looked up inside the bottomBar view rather than
            // across the whole layout.
            View bottomBar = FindViewById<View>(Resource.Id.bottomBar);
            _homeButton = bottomBar.FindViewById<ImageButton>(Resource.Id.homeButton);
            _newMemeButton = bottomBar.FindViewById<ImageButton>(Resource.Id.newMemeButton);
            _userProfileButton = bottomBar.FindViewById<ImageButton>(Resource.Id.userProfileButton);
            _adView = FindViewById<AdView>(Resource.Id.adView);
        }

        private bool IsInbuiltGallerySelected()
        {
            // Position 0 is "Our Memes", the built-in images; positions 1 and 2 use the device
            // gallery.
            return _imageOriginSpinner.SelectedItemPosition == 0;
        }

        private void SetUp()
        {
            // Views must be found first, because every handler below reads these fields.
            GetViews();
            AzureStorage.Initialize();
            AdRequest request = new AdRequest.Builder().AddTestDevice("YOUR_TEST_DEVICE_ID").Build();
            _adView.LoadAd(request);
            // The first adapter is built for built-in images, to match the spinner's default
            // position 0.
            NewMemeGalleryAdapter memeGalleryAdapter = new NewMemeGalleryAdapter(this, true, _imagePreviewImageView);
            _imageSelectionGridView.Adapter = memeGalleryAdapter;
            _imageSelectionGridView.ItemClick += delegate(object sender, AdapterView.ItemClickEventArgs args) 
            {
                Helper.HideKeyboard(this);
                // The clicked item's string is stored as LastSelectedItem, which the Next handler
                // later reads.
                memeGalleryAdapter.LastSelectedItem = memeGalleryAdapter.GetItem(args.Position).ToString();
                Helper.LoadImageIntoImageView(memeGalleryAdapter.LastSelectedItem, IsInbuiltGallerySelected(), _imagePreviewImageView); 
            };

            string[] opts = new string[] {"Our Memes", "Gallery", "Browse Gallery"};
            ArrayAdapter <string> spinnerArrayAdapter= new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, opts);
            _imageOriginSpinner.Adapter = spinnerArrayAdapter;
            bool ignoreSpinnerItemSelected = false;
            int prevSpinnerItemSelected = _imageOriginSpinner.SelectedItemPosition;

            // Choosing position 2 opens the picker and then puts the spinner back on the previous
            // position. SetSelection fires this handler again, and the flag makes that second call
            // return. For example, with previous 0 the user picks 2: the picker opens, the flag is
            // set, and SetSelection(0) re-enters, clears the flag and returns without rebuilding
            // the adapter.
            _imageOriginSpinner.ItemSelected += delegate(object sender, AdapterView.ItemSelectedEventArgs args)
            {
                if (args.Position == 2)
                {
                    OpenSelectImageBrowseGallery();
                    ignoreSpinnerItemSelected = true;
                    _imageOriginSpinner.SetSelection(prevSpinnerItemSelected);
                    return;
                }
                else
                if (ignoreSpinnerItemSelected)
                {
                    ignoreSpinnerItemSelected = false;
                    return;
                }

                // A real source change records the position for the next reset, shows search only
                // for built-in images, and swaps in a new adapter.
                prevSpinnerItemSelected = _imageOriginSpinner.SelectedItemPosition;
                _searchButton.Visibility = IsInbuiltGallerySelected()? ViewStates.Visible : ViewStates.Gone;
                // This assigns the captured local, so the click, Next and search handlers all use
                // the new adapter from now on.
                memeGalleryAdapter = new NewMemeGalleryAdapter(this, IsInbuiltGallerySelected(), _imagePreviewImageView);
                _imageSelectionGridView.Adapter = memeGalleryAdapter;
                ((BaseAdapter)_imageSelectionGridView.Adapter).NotifyDataSetChanged();
            };

            _nextTextView.Click += delegate(object sender, EventArgs args) 
            {
                // Nothing happens until an item has been chosen.
                if (string.IsNullOrEmpty(memeGalleryAdapter.LastSelectedItem))
                    return;
                if (IsInbuiltGallerySelected())
                {
                    Intent selectInbuiltImageIntent = new Intent(this, typeof(NewCaptionImageActivity));
                    // Built-in images skip cropping and go to the caption screen under the
                    // "assetPath" extra.
                    selectInbuiltImageIntent.PutExtra("assetPath", memeGalleryAdapter.LastSelectedItem);
                    StartActivity(selectInbuiltImageIntent);
                }
                else
                {
                    Intent cropImageIntent = new Intent(this, typeof(NewCropImageActivity));
                    cropImageIntent.PutExtra("imageUri", memeGalleryAdapter.LastSelectedItem);
                    StartActivity(cropImageIntent);
                }
            };

            _homeButton.Click += delegate (object sender, EventArgs args) {
                Intent showCommunityMemesIntent = new Intent(this, typeof(NewCommunityMemesActivity));
                StartActivity(showCommunityMemesIntent);
            };

            // Clicking this button does nothing on this screen.
            _newMemeButton.Click += delegate (object sender, EventArgs args) {};

            _userProfileButton.Click += delegate (object sender, EventArgs args) {
                Intent userProfileIntent = new Intent(this, typeof(NewUserProfileActivity));
                StartActivity(userProfileIntent);
            };

            _searchButton.Click += delegate (object sender, EventArgs args) 
            {
                _imageOriginLayout.Visibility = ViewStates.Gone;
                _searchLayout.Visibility = ViewStates.Visible;
            };

            _closeSearchButton.Click += delegate (object sender, EventArgs args)
            {
                Helper.HideKeyboard(this);
                _searchLayout.Visibility = ViewStates.Gone;
                _imageOriginLayout.Visibility = ViewStates.Visible;
            };

            _searchEditText.TextChanged += delegate (object sender, Android.Text.TextChangedEventArgs args)
            {
                // The query is trimmed and upper-cased before filtering; a blank query resets the
                // search instead.
                string query = args.Text.ToString().Trim().ToUpper();
                if (string.IsNullOrEmpty(query))
                    memeGalleryAdapter.ResetSearch();
                else
                    memeGalleryAdapter.Filter.InvokeFilter(query);
            };
        }

        private void OpenSelectImageBrowseGallery()
        {
            // Builds a chooser for local image content; the result returns to OnActivityResult
            // under PickImageId.
            Intent = new Intent();
            Intent.SetType("image/*");
            Intent.SetAction(Intent.ActionGetContent);
            Intent.PutExtra(Intent.ExtraLocalOnly, true);
            StartActivityForResult(Intent.CreateChooser(Intent, "Select Image"), (int)ActivityIdEnum.PickImageId);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == (int)ActivityIdEnum.PickImageId)
                if ((resultCode == Result.Ok) && (data != null))
                {
                    try
                    {
                        // The resolved path is only checked for null, to reject images that are
                        // not stored locally. The crop screen gets the content URI itself, under
                        // "fullImageUri".
                        string path = Helper.GetPathToMedia(ApplicationContext, data.Data);
                        if (path == null)
                        {
                            Toast.MakeText(this, "Error! Try using images that are stored locally!", ToastLength.Short).Show();
                            return;
                        }
                        Intent cropImageIntent = new Intent(this, typeof(NewCropImageActivity));
                        cropImageIntent.PutExtra("fullImageUri", data.Data.ToString());
                        StartActivity(cropImageIntent);
                    }
                    catch (Exception)
                    {
                        // Any failure while resolving the media shows the same message as a null
                        // path.
                        Toast.MakeText(this, "Error! Try using images that are stored locally!", ToastLength.Short).Show();
                    }
                }
        }
    }
}
