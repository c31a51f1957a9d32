/*
 * Runs the main meme editing screen. Once the runtime permissions in
 * GlobalValues.permissionsNeeded are granted, or at once below Android M, SetUp builds the UI,
 * loads the gallery, ads and settings, and wires the buttons. A picked image goes through a
 * chooser, a check for a local path and a cropping activity, and the cropped result becomes
 * imageMeme.originalImage. Previewing renders the caption, an optional watermark and the Instagram
 * step into imageMeme.memeBitmap, and saving needs that bitmap. Saving runs on a worker thread,
 * and an upload then follows according to the stored settings and login state. The shared
 * ImageMeme and the memesCreated counter carry state between the handlers, and once the counter
 * reaches six and an interstitial is loaded, the ad replaces the preview.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CropImageLibrary;
using Java.IO;
using ModernMemeMaker.Classes;
using ModernMemeMaker.Utils;
using Dmax.Dialog;
using Exception = System.Exception;
using Android.Gms.Ads;
using Uri = Android.Net.Uri;
using Android.Support.V4.Content;

namespace ModernMemeMaker.Activities
{
    /// <summary>
    /// MainLauncher makes this the app's entry screen. With SingleInstance, later starts such as
    /// the nav_new item in UserProfileActivity's menu reach the existing instance instead of
    /// creating a second one.
    /// </summary>
    [Activity (Label = "Modern Meme Maker", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleInstance)]
    public class ImageMemeActivity : Activity
    {
        EditText _captionEditText;
        ScrollView _scrollView;
        public ImageView _imageView;
        public RelativeLayout mainLayout;
        /// <summary>
        /// Assigned only in SetUp. OnStart and OnResume take a null value here to mean setup hasn't
        /// run yet.
        /// </summary>
        public RelativeLayout memeGalleryLayout;

        MemeGallery memeGallery;
        /// <summary>
        /// The meme being edited, created in SetUp and shared by the select, crop, preview, save
        /// and share handlers.
        /// </summary>
        public ImageMeme imageMeme;

        /// <summary>
        /// Shown in place of a preview; its AdListener requests the next ad and runs the deferred
        /// preview when the ad closes.
        /// </summary>
        InterstitialAd mInterstitialAd;
        AdView adView;

        /// <summary>
        /// Previews since the last interstitial. It is read from and written back to the "user"
        /// preferences, so the count carries across restarts.
        /// </summary>
        int memesCreated;

        /// <summary>
        /// Checks every required permission and requests the whole set at once if any one is
        /// missing. SetUp runs here only when all of them are already granted; otherwise setup
        /// waits for the reply.
        /// </summary>
        private void TryGetPermissions() {
            var grantedAll = true;
            foreach (var permission in GlobalValues.permissionsNeeded) {
                if (CheckSelfPermission(permission) != Permission.Granted) {
                    grantedAll = false;
                }
            }

            if (!grantedAll) {
                // requestPermissionsId is matched in OnRequestPermissionsResult.
                RequestPermissions(GlobalValues.permissionsNeeded, GlobalValues.requestPermissionsId);
            } else {
                SetUp();
            }
        }

        /// <summary>
        /// Handles only the reply to TryGetPermissions' request; other request codes are ignored. A
        /// single denied permission is enough to block startup.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == GlobalValues.requestPermissionsId) {
                // An interrupted request answers with no results, which grants nothing.
                var granted = grantResults.Length > 0;
                foreach (var result in grantResults) {
                    if (result != Permission.Granted) {
                        granted = false;
                    }
                }

                if (granted) {
                    SetUp();
                } else {
                    // The dialog can't be cancelled, so its only exit is OK, which closes the
                    // activity. SetUp never ran, so the screen has no content to fall back to.
                    var alert = new AlertDialog.Builder(this).Create();
                    alert.SetMessage("App can't start without permissions! :(");
                    alert.SetCancelable(false);
                    alert.SetCanceledOnTouchOutside(false);

                    alert.SetButton("OK", (c, e) =>
                    {
                        Finish();
                    });

                    alert.Show();
                }
            }


        }

        /// <summary>
        /// The NoTitle feature has to be requested before SetContentView, which runs later inside
        /// SetUp.
        /// </summary>
        protected override void OnCreate (Bundle bundle)
        {
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate (bundle);

            // Below Android M, permissions are granted at install, so setup starts at once. From M
            // on, it waits on the runtime check.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M) {
                SetUp();
            } else {
                TryGetPermissions();
            }


        }

        /// <summary>
        /// Gives focus to whichever layout is visible. When memeGalleryLayout is null, setup is
        /// still pending on permissions, so the method returns before touching any view or the
        /// banner ad.
        /// </summary>
        protected override void OnResume() {
            base.OnResume();

            RelativeLayout focusLayout;
            if (memeGalleryLayout != null) {
                if (memeGalleryLayout.Visibility == ViewStates.Visible) {
                    focusLayout = memeGalleryLayout;
                } else {
                    focusLayout = mainLayout;
                }
            } else {
                return;
            }

            focusLayout.RequestFocus();

            AdHelper.LoadNewBannerAd(adView);
        }

        /// <summary>
        /// Makes the same focus choice as OnResume but looks the layouts up by id, and it also
        /// returns early before SetUp has run.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            RelativeLayout focusLayout;
            if (memeGalleryLayout != null) {
                if (memeGalleryLayout.Visibility == ViewStates.Visible) {
                    focusLayout = FindViewById<RelativeLayout>(Resource.Id.memeGalleryLayout);
                } else {
                    focusLayout = FindViewById<RelativeLayout>(Resource.Id.mainLayout);
                }
            } else {
                return;
            }

            focusLayout.RequestFocus();
        }

        /// <summary>
        /// While the gallery is showing, Back acts like the gallery's close button instead of
        /// leaving the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            if (memeGalleryLayout.Visibility == ViewStates.Visible) {
                memeGallery.memeGalleryCloseButton.PerformClick();

            } else {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Runs once permissions are in place. Views can be found only after SetContentView. The
        /// gallery layout starts hidden, so the editor shows first, and the last step asks the
        /// gallery for a random meme, as the randomize button does.
        /// </summary>
        void SetUp()
        {
            // Installs a VM policy built with no detections enabled, replacing whatever VM policy
            // the process had.
            StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());
            AzureStorage.Initialize();

            imageMeme = new ImageMeme();

            mInterstitialAd = new InterstitialAd(this);
            mInterstitialAd.AdUnitId = "ca-app-pub-0000000000000000/0000000000";
            mInterstitialAd.AdListener = new AdListener(this);
            // Starts loading the first interstitial early, so it has time to be ready by the time
            // the preview counter reaches six.
            AdHelper.RequestNewInterstitial(mInterstitialAd);

            SetContentView (Resource.Layout.image_meme_activity);

            mainLayout = FindViewById<RelativeLayout>(Resource.Id.mainLayout);
            memeGalleryLayout = FindViewById<RelativeLayout>(Resource.Id.memeGalleryLayout);
            memeGalleryLayout.Visibility = ViewStates.Gone;

            memeGallery = new MemeGallery(this);
            memeGallery.GetMemesFromGallery();

            // Restores the preview counter, which defaults to 0 when the key has never been
            // written.
            memesCreated = BaseContext.GetSharedPreferences("user", FileCreationMode.Private).GetInt("memesCreated", 0);

            _scrollView = FindViewById<ScrollView>(Resource.Id.scrollView);

            _captionEditText = FindViewById<EditText>(Resource.Id.captionEditText);
            // Both focusing and tapping the caption field schedule a scroll to the bottom of the
            // form.
            _captionEditText.FocusChange += CaptionEditTextOnFocusChange;
            _captionEditText.Click += CaptionEditTextOnClick;

            _imageView = FindViewById<ImageView>(Resource.Id.mainImageView);

            var randomizeButton = FindViewById<Button>(Resource.Id.randomizeButton);
            // The chooser uses request code PickImageId, handled in OnActivityResult, which hands off to
            // cropping with code 2000.
            var selectImageButton = FindViewById<Button>(Resource.Id.selectImageButton);
            var shareMemeButton = FindViewById<Button>(Resource.Id.shareMemeButton);
            var saveMemeButton = FindViewById<Button>(Resource.Id.saveMemeButton);
            var previewMemeButton = FindViewById<Button>(Resource.Id.previewMemeButton);
            var topMenuButton = FindViewById<Button>(Resource.Id.topMenuButton);

            // The placeholder is set as a background, not as the image bitmap. The preview and the
            // crop result clear it with SetBackgroundResource(0) before they show a bitmap.
            _imageView.SetBackgroundResource(Resource.Drawable.meme_placeholder);
            _imageView.Visibility = ViewStates.Visible;

            randomizeButton.Click += RandomMemeButtonOnClick;
            selectImageButton.Click += SelectImageButtonOnClick;
            shareMemeButton.Click += ShareMemeButtonOnClick;
            saveMemeButton.Click += SaveMemeButtonOnClick;
            previewMemeButton.Click += PreviewMemeButtonOnClick;
            topMenuButton.Click += ShowMainMenu;

            // Loads the stored preferences into SettingsValues, which the preview and save paths
            // read later.
            SettingsValues.RetrieveSettings();

            adView = (AdView)FindViewById(Resource.Id.adView);
            AdHelper.LoadNewBannerAd(adView);

            memeGallery.GetRandom();
        }

        /// <summary>
        /// Shows the navigation popup anchored on the tapped button. The community, profile and
        /// settings items start their activities. The nav_new case does nothing, because nav_new
        /// opens this screen itself.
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
                        break;
                    case (Resource.Id.nav_hot):
                        intent = new Intent(this, typeof(CommunityMemesActivity));
                        intent.PutExtra("EXTRA_MEMES_MODE", "hot");
                        // ReorderToFront brings an existing community screen forward instead of
                        // stacking a new copy.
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
                        intent = new Intent(this, typeof(UserProfileActivity));
                        // An id of -1 asks UserProfileActivity for the signed-in user's own
                        // profile. NoHistory drops that screen from the back stack once the user
                        // leaves it.
                        intent.PutExtra("EXTRA_USERPROFILE_ID", -1);
                        intent.AddFlags(ActivityFlags.NoHistory);
                        this.StartActivity(intent);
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

        /// <summary>
        /// Shares only the file from the last save. The path is turned into a content URI through
        /// the app's FileProvider, whose authority is the package name plus ".fileprovider".
        /// </summary>
        void ShareMemeButtonOnClick (object sender, EventArgs eventArgs)
        {
            // Without a saved path there is no file to attach, so the user is asked to save first.
            if (string.IsNullOrEmpty(imageMeme.lastSavedPath)) {
                var alert = new AlertDialog.Builder(this).Create();
                alert.SetMessage("Please save a meme before sharing it.");
                alert.SetCancelable(true);
                alert.SetCanceledOnTouchOutside(true);

                alert.SetButton("OK", (c, e) => alert.Dismiss());

                alert.Show();
            } else {
                string fileType = "image/*";
                var sharingIntent = new Intent(Intent.ActionSend);
                sharingIntent.SetType(fileType);

                var uriToImage = FileProvider.GetUriForFile(this, this.ApplicationContext.PackageName + ".fileprovider",
                            new Java.IO.File(imageMeme.lastSavedPath));

                sharingIntent.PutExtra(Intent.ExtraStream, uriToImage);
                this.StartActivity(Intent.CreateChooser(sharingIntent, "Share meme via"));
            }
        }

        /// <summary>
        /// Stores the pick request in the activity's own Intent property. ExtraLocalOnly asks the
        /// chooser for content that is on the device.
        /// </summary>
        void SelectImageButtonOnClick (object sender, EventArgs eventArgs)
        {
            Intent = new Intent();
            Intent.SetType("image/*");
            Intent.SetAction(Intent.ActionGetContent);
            Intent.PutExtra(Intent.ExtraLocalOnly, true);
            StartActivityForResult(Intent.CreateChooser(Intent, "Select Image"), (int)ActivityIdEnum.PickImageId);
        }

        void RandomMemeButtonOnClick(object sender, EventArgs eventArgs)
        {
            memeGallery.GetRandom();
        }

        /// <summary>
        /// Only gaining focus schedules a scroll; losing it does nothing. The scroll runs 300 ms
        /// later on the UI thread.
        /// </summary>
        void CaptionEditTextOnFocusChange(object sender, View.FocusChangeEventArgs eventArgs)
        {
            RunOnUiThread(() =>
            {
                if (eventArgs.HasFocus)
                    _scrollView.PostDelayed(ScrollToBottom, 300);
            });
        }

        /// <summary>
        /// A tap also scrolls, because a tap on a field that already has focus raises no focus
        /// change.
        /// </summary>
        void CaptionEditTextOnClick(object sender, EventArgs eventArgs)
        {
            RunOnUiThread(() =>
            {
                _scrollView.PostDelayed(ScrollToBottom, 300);
            });
        }

        /// <summary>
        /// FullScroll(Down) jumps to the bottom of the scroll view's content.
        /// </summary>
        void ScrollToBottom()
        {
            _scrollView.FullScroll(FocusSearchDirection.Down);
        }

        /// <summary>
        /// Renders the meme into imageMeme.memeBitmap and shows it. It does nothing until an image
        /// has been cropped in, and a null resize result stops it before the bitmap is reset. The
        /// watermark is drawn before the Instagram step, so that step works on an image that
        /// already carries it. The preview button calls this directly, and so does the
        /// interstitial's close.
        /// </summary>
        public void PreviewImageMeme()
        {
            if (imageMeme.originalImage == null)
                return;

            imageMeme._caption = FindViewById<EditText>(Resource.Id.captionEditText).Text;
            // The font is loaded from the assets on every preview and is passed to both the resize
            // and the drawing steps.
            Typeface captionFont = Typeface.CreateFromAsset(ApplicationContext.Assets, "Helvetica.otf");

            imageMeme.resizedImage = imageMeme.HandleImageResize(captionFont);

            if (imageMeme.resizedImage == null)
                return;

            imageMeme.ResetMemeBitmap();
            imageMeme.DrawMemeCanvas(captionFont);

            if (SettingsValues.pref_watermark_enabled)
                imageMeme.DrawWatermark(captionFont);

            if (SettingsValues.pref_key_image_instagramready)
                imageMeme.MakeInstagramReady();

            // Clears the placeholder background so that only the rendered meme shows.
            _imageView.SetBackgroundResource(0);
            _imageView.SetImageBitmap(imageMeme.memeBitmap);
        }

        /// <summary>
        /// Counts every tap. With an interstitial loaded and six or more taps counted, the counter
        /// resets and the ad shows instead, and the preview then runs from AdListener.OnAdClosed.
        /// For example, taps 1 to 5 preview directly, and tap 6 shows the ad if one is loaded. If
        /// no ad is loaded at tap 6, it previews, and tap 7 tries again.
        /// </summary>
        void PreviewMemeButtonOnClick(object sender, EventArgs eventArgs)
        {
            memesCreated += 1;

            if (mInterstitialAd.IsLoaded && memesCreated >= 6) {
                memesCreated = 0;
                mInterstitialAd.Show();
            } else {
                PreviewImageMeme();
            }

            // Commit writes synchronously, so the new count, including a reset to 0, is stored
            // before the handler returns.
            BaseContext.GetSharedPreferences("user", FileCreationMode.Private).Edit().PutInt("memesCreated", memesCreated).Commit();
        }

        /// <summary>
        /// Async void lets the click handler start it; a failed save closes the progress dialog
        /// and says so in a toast.
        /// </summary>
        async void SaveImageMemeAsync() {

            // The save itself runs on a thread-pool thread while the dialog shows. After the
            // await, the method continues on the UI thread, where it creates the toasts and
            // dialogs.
            var dialog = Helper.CreateProgressDialog(this, "Saving...");
            try {
                dialog.Show();
                await Task.Run(() => {
                    imageMeme.Save();
                });
                dialog.Dismiss();

                Toast.MakeText(this, "Meme saved!", ToastLength.Short).Show();

            } catch (Exception e) {
                dialog.Dismiss();
                Toast.MakeText(this, "Problem saving the meme! " + e.Message, ToastLength.Short).Show();
                return;
            }

            // Once a save succeeds, the upload step follows the settings. "Never ask" stops here,
            // "always upload" tries at once, and otherwise CallUploadDialog asks the user.
            if (SettingsValues.pref_neverAskUpload) {
                return;
            }

            if (SettingsValues.pref_alwaysUpload) {

                // Always-upload needs a connection. Without one, the meme stays saved locally and
                // only a toast is shown.
                if (!Helper.IsConnected()) {
                    Toast.MakeText(this, "No internet connection! ", ToastLength.Short).Show();
                    return;
                }

                // With no live session, the stored login details are tried first. The login
                // dialog, given the meme, appears only if that still leaves no logged-in user.
                if (Helper.IsLoggedIn()) {
                    dialog = Helper.CreateProgressDialog(this, "Uploading...");
                    dialog.Show();
                    await imageMeme.UploadAsyncFromLastSaved(this);
                    dialog.Dismiss();
                }
                else {
                    dialog = Helper.CreateProgressDialog(this, "Logging in...");
                    dialog.Show();
                    await Helper.CheckStoredLogInInfoAsync(this);
                    dialog.Dismiss();

                    if (GlobalValues.loggedInUser != null) {
                        dialog = Helper.CreateProgressDialog(this, "Uploading...");
                        dialog.Show();
                        await imageMeme.UploadAsyncFromLastSaved(this);
                        dialog.Dismiss();
                    }
                    else {
                        Helper.CallLoginDialog(this, imageMeme);
                    }
                }
            }
            else {
                Helper.CallUploadDialog(this, imageMeme);
            }
        }

        void SaveMemeButtonOnClick(object sender, EventArgs eventArgs)
        {
            // memeBitmap is set only by a preview and dropped with each new picture, so saving
            // requires a preview of the picture shown.
            if (imageMeme.memeBitmap == null)
            {   
                Toast.MakeText(this, "Preview before saving!", ToastLength.Short).Show();
                return;
            }

            // Fire-and-forget: the click returns at once while saving continues, and save errors
            // are handled inside the method.
            SaveImageMemeAsync();
        }

        /// <summary>
        /// Works as a two-step chain: the pick result starts CropImage with code 2000, and the crop
        /// result loads the bitmap. A cancelled result or null data matches neither branch and
        /// changes nothing.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) {

            if (requestCode == (int)ActivityIdEnum.PickImageId && resultCode == Result.Ok && data != null) {
                try {
                    // A URI that doesn't resolve to a file path is rejected before cropping
                    // starts.
                    if (Helper.GetPathToMedia(ApplicationContext, data.Data) == null) {
                        Toast.MakeText(this, "Error! Try using images that are stored locally!", ToastLength.Short).Show();
                        return;
                    }

                    imageMeme.imageUri = data.Data;

                    Intent intent = new Intent(this, typeof(CropImage));
                    intent.PutExtra("scale", false);
                    // CropImage writes its output to croppedImagePath, which it receives as a
                    // FileProvider URI. The grant flags let it read the source and write to that
                    // target.
                    intent.PutExtra("saveUri", FileProvider.GetUriForFile(this, this.ApplicationContext.PackageName + ".fileprovider", new File(imageMeme.croppedImagePath)).ToString());
                    intent.PutExtra("imageUri", imageMeme.imageUri.ToString());
                    intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                    intent.AddFlags(ActivityFlags.GrantWriteUriPermission);

                    StartActivityForResult(intent, 2000);

                } catch (Java.Lang.Exception) {
                    Toast.MakeText(this, "Error! Try using images that are stored locally!", ToastLength.Short).Show();
                }

            } else if (requestCode == 2000 && resultCode == Result.Ok && data != null) {
                try {
                    // A crop result always brings the main editor back into view, even when the
                    // pick started from the gallery.
                    mainLayout.Visibility = ViewStates.Visible;
                    memeGalleryLayout.Visibility = ViewStates.Gone;

                    // The crop returns its output URI in the "data" string extra, not in
                    // data.Data.
                    imageMeme.imageUri = Uri.Parse(data.Extras.GetString("data"));
                    imageMeme.originalImage = MediaStore.Images.Media.GetBitmap(ContentResolver, imageMeme.imageUri);
                    imageMeme.memeBitmap = null;

                    _imageView.SetBackgroundResource(0);
                    _imageView.SetImageBitmap(imageMeme.originalImage);

                } catch (Java.Lang.OutOfMemoryError e) {
                    Toast.MakeText(this, "Error! " + e.Message, ToastLength.Short).Show();
                    return;
                }
            }
        }

        /// <summary>
        /// Holds the activity so it can reach the activity's interstitial and preview. Closing an
        /// ad queues the next interstitial request and then runs the preview that
        /// PreviewMemeButtonOnClick deferred.
        /// </summary>
        private class AdListener : Android.Gms.Ads.AdListener
        {
            ImageMemeActivity that;

            public AdListener(ImageMemeActivity that)
            {
                this.that = that;
            }
            public override void OnAdClosed()
            {
                AdHelper.RequestNewInterstitial(that.mInterstitialAd);
                that.PreviewImageMeme();
            }
        }

    }
}
