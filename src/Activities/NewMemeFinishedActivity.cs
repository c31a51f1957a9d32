/*
 * Shows the finished meme decoded from the temp path in the intent and offers Done, Save and
 * Share. Save runs ImageMeme.Save on a background thread behind a progress dialog. Depending on
 * two upload settings it then stops, uploads (logging in from stored credentials if needed and
 * falling back to a login dialog), or asks the user through an upload dialog. Share exposes the
 * same temp file through a FileProvider content URI, and Done returns to image selection.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using ModernMemeMaker.Classes;
using ModernMemeMaker.Utils;
using System;
using System.IO;
using Java.IO;

namespace ModernMemeMaker.Activities
{
    /// <summary>
    /// With SingleTop, launching this activity while it is already on top of its task reuses that
    /// instance.
    /// </summary>
    [Activity(Label = "Modern Memes",
        ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    class NewMemeFinishedActivity : Activity
    {
        private ImageButton _backButton;
        private ImageView _memeImageView;
        private TextView _doneTextView, _saveTextView, _shareTextView;
        private ImageButton _homeButton, _newMemeButton, _userProfileButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.NewActivity_MemeFinished);

            SetUp();
        }

        private void GetViews()
        {
            // The back button is found by the same id the caption screen uses, so this layout must
            // contain a view with that id.
            _backButton = FindViewById<ImageButton>(Resource.Id.CaptionImage_BackButton);
            _memeImageView = FindViewById<ImageView>(Resource.Id.MemeFinished_ImageView);
            _doneTextView = FindViewById<TextView>(Resource.Id.MemeFinished_DoneTextView);
            _saveTextView = FindViewById<TextView>(Resource.Id.MemeFinished_SaveTextView);
            _shareTextView = FindViewById<TextView>(Resource.Id.MemeFinished_ShareTextView);
            View toolbar = FindViewById<View>(Resource.Id.Captionmage_Include_Toolbar);
            _homeButton = toolbar.FindViewById<ImageButton>(Resource.Id.NavToolbar_HomeButton);
            _newMemeButton = toolbar.FindViewById<ImageButton>(Resource.Id.NavToolbar_NewMemeButton);
            _userProfileButton = toolbar.FindViewById<ImageButton>(Resource.Id.NavToolbar_UserProfileButton);
        }

        private void SetUp()
        {
            GetViews();

            string tempMemePath = Intent.GetStringExtra("tempImagePath");
            // Decoded once; the same bitmap object is both displayed and handed to the save step.
            Bitmap memeBitmap = BitmapFactory.DecodeFile(tempMemePath);

            _memeImageView.SetImageBitmap(memeBitmap);

            _backButton.Click += (sender, args) =>
            {
                Finish();
            };

            _doneTextView.Click += (sender, args) =>
            {
                Intent intent = new Intent(this, typeof(NewSelectImageActivity));
                // ClearTop: if an image selection screen is already in the back stack, every
                // activity above it, including this one, is finished.
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(intent);
            };

            _saveTextView.Click += (sender, args) =>
            {
                // The meme carries only memeBitmap here, with no caption or original image.
                ImageMeme meme = new ImageMeme();
                meme.memeBitmap = memeBitmap;
                SaveMemeAsync(meme);
            };

            _shareTextView.Click += (sender, args) =>
            {
                // The authority is the package name plus ".fileprovider" and must match the app's
                // declared provider; the file shared is the temp JPEG, not the saved copy.
                Intent sendIntent = Helper.CreateShareIntent(FileProvider.GetUriForFile(this, ApplicationContext.PackageName + ".fileprovider", new Java.IO.File(tempMemePath)));
                StartActivity(Intent.CreateChooser(sendIntent, "Share meme via"));
            };

            _homeButton.Click += (sender, args) =>
            {
                Intent intent = new Intent(this, typeof(NewCommunityMemesActivity));
                StartActivity(intent);
            };

            _newMemeButton.Click += (sender, args) =>
            {
            };

            _userProfileButton.Click += (sender, args) =>
            {
                Intent intent = new Intent(this, typeof(NewUserProfileActivity));
                StartActivity(intent);
            };
        }

        /// <summary>
        /// Started from a click handler without being awaited. Only the save step sits inside try,
        /// so a save failure shows a toast and returns before any upload logic runs.
        /// </summary>
        private async void SaveMemeAsync(ImageMeme imageMeme)
        {
            var dialog = Helper.CreateProgressDialog(this, "Saving...");
            try
            {
                Helper.ShowProgressDialog(dialog);

                // Saving runs on the thread pool; after the await, execution resumes on the UI
                // context, so the dialog and toast calls below run on the UI thread.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    imageMeme.Save();
                });

                Helper.DismissProgressDialog(dialog);
                Toast.MakeText(this, "Meme saved!", ToastLength.Short).Show();
            }
            catch (Exception e)
            {
                Helper.DismissProgressDialog(dialog);
                Toast.MakeText(this, "Problem saving meme! " + e.Message, ToastLength.Short).Show();
                return;
            }

            // Order of checks: neverAskUpload wins over alwaysUpload, and when neither is set the
            // user is asked through the upload dialog.
            if (SettingsValues.pref_neverAskUpload) return; // done

            if (SettingsValues.pref_alwaysUpload)
            {
                // Connectivity is checked only on the automatic-upload path.
                if (!Helper.IsConnected())
                {
                    Toast.MakeText(this, "No internet connection!", ToastLength.Short).Show();
                    return;
                }

                if (Helper.IsLoggedIn())
                {
                    var progressDialog = Helper.CreateProgressDialog(this, "Uploading...");
                    Helper.ShowProgressDialog(progressDialog);

                    await imageMeme.UploadAsyncFromLastSaved(this);

                    Helper.DismissProgressDialog(progressDialog);
                }
                else
                {
                    var progressDialog = Helper.CreateProgressDialog(this, "Logging in...");
                    Helper.ShowProgressDialog(progressDialog);

                    // Whether the stored login worked is read afterwards from
                    // GlobalValues.loggedInUser.
                    await Helper.CheckStoredLogInInfoAsync(this);

                    Helper.DismissProgressDialog(progressDialog);

                    if (GlobalValues.loggedInUser != null)
                    {
                        progressDialog = Helper.CreateProgressDialog(this, "Uploading...");
                        Helper.ShowProgressDialog(progressDialog);

                        await imageMeme.UploadAsyncFromLastSaved(this);

                        Helper.DismissProgressDialog(progressDialog);
                    }
                    else
                    {
                        // If stored credentials don't log the user in, an interactive login is
                        // offered with the meme passed along.
                        Helper.CallLoginDialog(this, imageMeme);
                    }
                }
            }
            else
            {
                Helper.CallUploadDialog(this, imageMeme);
            }
        }
    }
}
