/*
 * Lets the user caption a chosen image, preview the rendered meme, and pass the finished JPEG on
 * to the next screen. The source image comes either from a temp file written after cropping (when
 * the isFromCrop extra is true) or from an app asset path. Cropped images larger than
 * GlobalValues' maximum size are scaled down first. Previewing renders the meme through ImageMeme,
 * adding a watermark or Instagram-ready step when the settings ask for them. Next either shows an
 * interstitial ad, whose close handler then continues the flow, or continues at once; both paths
 * meet in NextButtonClicked, which saves the render to a temp file and starts the finished screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using ModernMemeMaker.Classes;
using ModernMemeMaker.Utils;
using System;

namespace ModernMemeMaker.Activities
{
    /// <summary>
    /// With SingleTop, launching this activity while it is already on top of its task reuses that
    /// instance instead of creating a new one.
    /// </summary>
    [Activity(Label = "Modern Memes",
        ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class NewCaptionImageActivity : Activity
    {
        private ImageButton _backButton;
        private ImageButton _settingsButton;
        private TextView _previewMemeTextView, _nextTextView;
        private ImageView _memePreviewImageView;
        private EditText _captionEditText;
        private ImageButton _homeButton, _newMemeButton, _userProfileButton;

        /// <summary>
        /// The meme being built: originalImage is set once in SetUp, while the caption and rendered
        /// bitmaps are refreshed on every preview.
        /// </summary>
        private ImageMeme _imageMeme;
        /// <summary>
        /// Loaded in SetUp and loaded again by the listener after each close, so a later Next tap
        /// can find IsLoaded true again.
        /// </summary>
        private InterstitialAd _interstitialAd;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Window features must be requested before SetContentView adds content, so this call
            // has to stay first.
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.NewActivity_CaptionImage);

            // SetUp depends on the layout already being set, because GetViews looks its views up
            // in it.
            SetUp();
        }

        

        /// <summary>
        /// The three navigation buttons are searched inside the included toolbar view; if that
        /// include id is not in the layout, toolbar is null and the lookups after it throw.
        /// </summary>
        private void GetViews()
        {
            _settingsButton = FindViewById<ImageButton>(Resource.Id.CaptionImage_SettingsButton);
            _backButton = FindViewById<ImageButton>(Resource.Id.CaptionImage_BackButton);
            _previewMemeTextView = FindViewById<TextView>(Resource.Id.CaptionImage_PreviewMemeTextView);
            _nextTextView = FindViewById<TextView>(Resource.Id.CaptionImage_NextTextView);
            _memePreviewImageView = FindViewById<ImageView>(Resource.Id.CaptionImage_MemePreview);
            _captionEditText = FindViewById<EditText>(Resource.Id.CaptionImage_CaptionEditText);
            View toolbar = FindViewById<View>(Resource.Id.Captionmage_Include_Toolbar);
            _homeButton = toolbar.FindViewById<ImageButton>(Resource.Id.NavToolbar_HomeButton);
            _newMemeButton = toolbar.FindViewById<ImageButton>(Resource.Id.NavToolbar_NewMemeButton);
            _userProfileButton = toolbar.FindViewById<ImageButton>(Resource.Id.NavToolbar_UserProfileButton);
        }

        private void SetUp()
        {
            GetViews();


            // interstitial
            _interstitialAd = new InterstitialAd(this);
            _interstitialAd.AdUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";
            AdRequest adRequest = new AdRequest.Builder().AddTestDevice("YOUR_TEST_DEVICE_ID").Build();
            _interstitialAd.LoadAd(adRequest);
            // This listener's OnAdClosed continues to the finished screen after the ad is
            // dismissed.
            _interstitialAd.AdListener = new InterstitialAdListener(this);
            



            // Settings are loaded before any preview reads the watermark and Instagram flags.
            SettingsValues.RetrieveSettings();

            // If the extra is missing this is false, so the asset-path branch runs.
            bool isFromCrop = Intent.GetBooleanExtra("isFromCrop", false);

            _imageMeme = new ImageMeme();

            Bitmap bitmap;
            if (isFromCrop)
            {
                string tempImagePath = Intent.GetStringExtra("tempImagePath");
                bitmap = BitmapFactory.DecodeFile(tempImagePath);
                // Scaling happens only when one dimension is over its limit; asset images in the
                // other branch are used at their decoded size.
                if (bitmap != null && (bitmap.Width > GlobalValues.maxWidth || bitmap.Height > GlobalValues.maxHeight))
                {
                    bitmap = GetResizedBitmap(bitmap);
                }
            }
            else
            {
                string assetPath = Intent.GetStringExtra("assetPath");
                bitmap = Helper.GetBitmapFromAsset(assetPath);
            }

            if (bitmap == null)
            {
                Toast.MakeText(this, "Something went wrong!", ToastLength.Short).Show();
                Finish();
            }

            _memePreviewImageView.SetImageBitmap(bitmap);
            // PreviewImageMeme returns early unless originalImage is set, so every render starts
            // from this bitmap.
            _imageMeme.originalImage = bitmap;

            _backButton.Click += (sender, args) =>
            {
                Finish();
            };

            _previewMemeTextView.Click += (sender, args) =>
            {
                _imageMeme._caption = _captionEditText.Text;
                PreviewImageMeme(_imageMeme);
            };

            _nextTextView.Click += (sender, args) =>
            {
                
                // When an ad is loaded it is shown if Helper.ShouldShowInterstitial allows it, or
                // always while hasCreatedAMeme is still false. With no loaded ad the user goes
                // straight on, so Next never stalls on the ad.
                if (_interstitialAd.IsLoaded)
                {
                    
                    if (Helper.ShouldShowInterstitial() || !GlobalValues.hasCreatedAMeme)
                    {
                        _interstitialAd.Show();
                    }
                    else
                    {
                        NextButtonClicked();
                    }
                }
                else
                {
                    NextButtonClicked();
                }
                
            };

            _settingsButton.Click += (object sender, EventArgs e) =>
            {
                Intent intent = new Intent(this, typeof(SettingsActivity));
                StartActivity(intent);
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
        /// Renders again first so memeBitmap reflects the current caption and settings before it is
        /// written out.
        /// </summary>
        private void NextButtonClicked()
        {
            PreviewImageMeme(_imageMeme);

            // The same file name in the temp directory is used each time, and FileMode.Create
            // truncates it, so every Next overwrites the previous meme.
            string tempImagePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tempImage.jpg");
            var outStream = new System.IO.FileStream(tempImagePath, System.IO.FileMode.Create);
            // JPEG at quality 100; the stream is closed before the next screen reads the file.
            _imageMeme.memeBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, outStream);
            outStream.Close();

            Intent intent = new Intent(this, typeof(NewMemeFinishedActivity));
            intent.PutExtra("tempImagePath", tempImagePath);
            StartActivity(intent);
        }

        /// <summary>
        /// One scale factor, the smaller of the two ratios, keeps the aspect ratio and fits both
        /// limits. With limits of 1000 by 1000 and a 2000x1500 bitmap, the ratios are 0.5 and about
        /// 0.667, so the scale is 0.5 and the result is 1000x750.
        /// </summary>
        private Bitmap GetResizedBitmap(Bitmap bm)
        {
            var scale = Math.Min((float)GlobalValues.maxWidth / bm.Width, (float)GlobalValues.maxHeight / bm.Height);
            Matrix matrix = new Matrix();
            matrix.PostScale(scale, scale);
            Bitmap resizedBitmap = Bitmap.CreateBitmap(bm, 0, 0, bm.Width, bm.Height, matrix, false);
            // The input is recycled, so callers must use only the returned bitmap; SetUp reassigns
            // its variable for this reason.
            bm.Recycle();
            return resizedBitmap;
        }

        private void PreviewImageMeme(ImageMeme imageMeme)
        {
            if (imageMeme.originalImage == null) return;

            Helper.HideKeyboard(this);

            imageMeme._caption = FindViewById<EditText>(Resource.Id.CaptionImage_CaptionEditText).Text;

            // One typeface is loaded per preview and shared by the resize, caption and watermark
            // steps.
            var typeface = Typeface.CreateFromAsset(ApplicationContext.Assets, "Helvetica.otf");

            // A null resize result stops rendering and leaves the previous preview on screen.
            imageMeme.resizedImage = imageMeme.HandleImageResize(typeface);

            if (imageMeme.resizedImage == null) return;

            // memeBitmap goes through reset, caption drawing and then the optional watermark and
            // Instagram steps in this order before it is displayed.
            imageMeme.ResetMemeBitmap();
            imageMeme.DrawMemeCanvas(typeface);

            // draw watermark
            if (SettingsValues.pref_watermark_enabled)
            {
                imageMeme.DrawWatermark(typeface);
            }

            // instagram ready
            if (SettingsValues.pref_key_image_instagramready)
            {
                imageMeme.MakeInstagramReady();
            }

            _memePreviewImageView.SetImageBitmap(imageMeme.memeBitmap);
        }

        /// <summary>
        /// Holds the activity so it can reload the ad and resume the Next flow from inside the ad
        /// callback.
        /// </summary>
        private class InterstitialAdListener : AdListener
        {
            private NewCaptionImageActivity that;

            public InterstitialAdListener(NewCaptionImageActivity captionImageActivity)
            {
                that = captionImageActivity;
            }

            public override void OnAdClosed()
            {
                // Setting hasCreatedAMeme means later Next taps leave the ad decision to
                // Helper.ShouldShowInterstitial; the close time goes into lastInterstitialShown.
                GlobalValues.lastInterstitialShown = DateTime.Now;
                GlobalValues.hasCreatedAMeme = true;
                AdRequest adRequest = new AdRequest.Builder().AddTestDevice("YOUR_TEST_DEVICE_ID").Build();
                // A new ad starts loading before the flow continues, so the next Next tap may find
                // it ready.
                that._interstitialAd.LoadAd(adRequest);
                that.NextButtonClicked();
            }
        }
    }
}
