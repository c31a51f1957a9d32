/*
 * Wires the meme gallery panel of an ImageMemeActivity. The constructor hooks only the open
 * button; GetMemesFromGallery lists the gallery asset names, creates the adapter and hooks the
 * search box, close button and item clicks. That call must come before search or GetRandom, which
 * use listAdapter and the search box. Picking a meme decodes its asset into
 * imageMeme.originalImage, sets memeBitmap to null, shows the image and hides the gallery.
 */
using System.Linq;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using ModernMemeMaker.Activities;
using Java.Util;
using Application = Android.App.Application;

namespace ModernMemeMaker.Utils
{
    public class MemeGallery
    {
        private System.Collections.Generic.List<string> memes_names;
        private System.Collections.Generic.List<Bitmap> memes_images;
        public MemeGalleryAdapter listAdapter;
        public ListView memeGalleryListView;
        public EditText memeGallerySearchEditText;
        public Button memeGalleryButton;
        public Button memeGalleryCloseButton;
        private ImageMemeActivity parentActivity;

        public MemeGallery(ImageMemeActivity parentActivity)
        {
            memes_names = new System.Collections.Generic.List<string>();
            memes_images = new System.Collections.Generic.List<Bitmap>();
            this.parentActivity = parentActivity;
            memeGalleryButton = parentActivity.FindViewById<Button>(Resource.Id.button11);
            memeGalleryButton.Click += MemeGalleryButtonOnClick;
        }

        public void GetMemesFromGallery()
        {
            memes_names = Application.Context.Assets.List(GlobalValues.memesGalleryName).ToList();
            listAdapter = new MemeGalleryAdapter(parentActivity, memes_names);
            memeGalleryListView = parentActivity.FindViewById<ListView>(Resource.Id.listView1);
            memeGalleryListView.Adapter = listAdapter;
            
            memeGallerySearchEditText = parentActivity.FindViewById<EditText>(Resource.Id.editText1);
            memeGallerySearchEditText.TextChanged += MemeGallerySearchTextChange;

            memeGalleryCloseButton = parentActivity.FindViewById<Button>(Resource.Id.buttonCloseGallery);
            memeGalleryCloseButton.Click += (sender, e) =>
            {
                memeGallerySearchEditText.Text = "";
                parentActivity.memeGalleryLayout.Visibility = ViewStates.Gone;
                parentActivity.mainLayout.Visibility = ViewStates.Visible;
            };
            
            memeGalleryListView.ItemClick += (sender, e) =>
            {
                // The position indexes matchMemes, so it picks from the filtered results shown.
                var assetFilename = listAdapter.matchMemes[e.Position];
                parentActivity.imageMeme.originalImage = GetBitmapFromAsset(assetFilename);
                parentActivity.imageMeme.memeBitmap = null;
                // Clearing the search text raises TextChanged, which restores the full list
                // through ResetSearch.
                memeGallerySearchEditText.Text = "";
                // A resource id of 0 removes the image view's background.
                parentActivity._imageView.SetBackgroundResource(0);
                parentActivity._imageView.SetImageBitmap(parentActivity.imageMeme.originalImage);
                parentActivity.mainLayout.Visibility = ViewStates.Visible;
                parentActivity.memeGalleryLayout.Visibility = ViewStates.Gone;
            };
        }

        private Bitmap GetBitmapFromAsset(string strName)
        {
            var assetManager = Android.App.Application.Context.Assets;
            System.IO.Stream istr = null;
            try
            {
                // Opens from the gallery path plus the file name; a failure prints the stack trace
                // and leaves istr null, so Close is skipped.
                istr = assetManager.Open(GlobalValues.memesGalleryPath + strName);
            }
            catch (Java.IO.IOException e)
            {
                e.PrintStackTrace();
            }
    
            var bitmap = BitmapFactory.DecodeStream(istr);
            istr?.Close();
            
            return bitmap;
        }
        
        private void MemeGallerySearchTextChange(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Trimmed and upper-cased to match the adapter's upper-case comparison, so "  cat " is
            // searched as "CAT".
            var filterString = e.Text.ToString().Trim().ToUpper();
            if (string.IsNullOrEmpty(filterString))
            {
                listAdapter.ResetSearch();
            }
            else
            {
                listAdapter.Filter.InvokeFilter(filterString);
            }
        }
        
        private void MemeGalleryButtonOnClick(object sender, System.EventArgs eventArgs)
        {
            // Opening hides the button screen, while closing shows the main layout again.
            parentActivity.FindViewById<RelativeLayout>(Resource.Id.buttonScreen).Visibility = ViewStates.Invisible;
            parentActivity.memeGalleryLayout.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Picks a random meme from the current matches, not always the full list; with 3 matches,
        /// NextInt(3) returns an index from 0 to 2.
        /// </summary>
        public void GetRandom()
        {
            if (listAdapter.IsEmpty)
            {
                return;
            }
            var rng = new Random();
            int selected = rng.NextInt(listAdapter.Count);
            var assetFilename = listAdapter.matchMemes[selected];
            if (string.IsNullOrEmpty(assetFilename))
            {
                return;
            }
            parentActivity.imageMeme.originalImage = GetBitmapFromAsset(assetFilename);
            parentActivity.imageMeme.memeBitmap = null;
            memeGallerySearchEditText.Text = "";
            parentActivity._imageView.SetBackgroundResource(0);
            parentActivity._imageView.SetImageBitmap(parentActivity.imageMeme.originalImage);
            parentActivity.mainLayout.Visibility = ViewStates.Visible;
            parentActivity.memeGalleryLayout.Visibility = ViewStates.Gone;
        }
    }
}
