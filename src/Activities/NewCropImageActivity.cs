/*
 * Lets the user crop a picked image and passes the crop on to the caption screen. The source comes
 * from the "fullImageUri" extra when present, otherwise the "imageUri" extra is appended to the
 * external media content URI. OnNewIntent repeats that choice so a reused instance shows the newly
 * picked picture. Tapping next writes the crop to a temp JPEG and starts NewCaptionImageActivity
 * with its path and an isFromCrop flag.
 */
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ModernMemeMaker.Classes;
using ModernMemeMaker.Utils;
using ModernMemeMaker;
using Square.Picasso;

namespace ModernMemeMaker.Activities
{
    [Activity(Label = "Modern Memes", LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.Portrait)]
    public class NewCropImageActivity : Activity
    {
        private ImageButton _backButton;
        private TextView _nextTextView;
        private Com.Theartofdev.Edmodo.Cropper.CropImageView _cropImageView;

        ImageButton _homeButton, _newMemeButton, _userProfileButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.newCrop);
            SetUp();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // The running crop screen is reused for a picture picked anew, so it loads that one.
            Intent = intent;
            _cropImageView.SetImageUriAsync(Intent.GetStringExtra("fullImageUri") != null ?
                Android.Net.Uri.Parse(Intent.GetStringExtra("fullImageUri")) :
                Android.Net.Uri.WithAppendedPath(MediaStore.Images.Media.ExternalContentUri, Intent.GetStringExtra("imageUri")));
        }

        void GetViews()
        {
            _backButton = FindViewById<ImageButton>(Resource.Id.backButton);
            _nextTextView = FindViewById<TextView>(Resource.Id.nextText);
            _cropImageView = FindViewById<Com.Theartofdev.Edmodo.Cropper.CropImageView>(Resource.Id.cropImageView);

            View footerLayout = FindViewById<View>(Resource.Id.footerLayout);
            _homeButton = footerLayout.FindViewById<ImageButton>(Resource.Id.homeButton);
            _newMemeButton = footerLayout.FindViewById<ImageButton>(Resource.Id.newMemeButton);
            _userProfileButton = footerLayout.FindViewById<ImageButton>(Resource.Id.addButton);
        }
        void SetUp()
        {
            GetViews();

            // For example, an "imageUri" extra of "42" with no "fullImageUri" gives the external
            // media content URI with "/42" appended.
            Android.Net.Uri uri = Intent.GetStringExtra("fullImageUri") != null ?
                Android.Net.Uri.Parse(Intent.GetStringExtra("fullImageUri")) :
                Android.Net.Uri.WithAppendedPath(MediaStore.Images.Media.ExternalContentUri, Intent.GetStringExtra("imageUri"));
            _cropImageView.SetImageUriAsync(uri);

            _backButton.Click += delegate
            {
                // Finishing returns to the previous screen without passing anything back.
                Finish();
            };

            _nextTextView.Click += delegate
            {
                Bitmap bitmap = _cropImageView.CroppedImage;

                // The file name is fixed, so each crop overwrites the previous temp image.
                string tempImagePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tempImage.jpg");
                using (var stream = System.IO.File.Open(tempImagePath, FileMode.Create))
                {
                    // Quality 100 is the highest JPEG quality, so the crop loses as little detail
                    // as possible before captioning.
                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                }

                Intent intent = new Intent(this, typeof(NewCaptionImageActivity));
                intent.PutExtra("tempImagePath", tempImagePath);
                intent.PutExtra("isFromCrop", true);
                StartActivity(intent);
            };

            _homeButton.Click += delegate
            {
                // The community feed is SingleTask, so an existing instance in the task is brought
                // forward.
                Intent intent = new Intent(this, typeof(NewCommunityMemesActivity));
                StartActivity(intent);
            };
            _newMemeButton.Click += delegate
            {

            };
            _userProfileButton.Click += delegate
            {
                Intent intent = new Intent(this, typeof(NewUserProfileActivity));
                StartActivity(intent);
            };
        }
    }
}
