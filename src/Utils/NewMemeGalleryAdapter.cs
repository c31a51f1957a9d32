/*
 * Grid adapter for picking a meme image, fed either by file names from the app's assets folder or
 * by image ids from the device gallery. The constructor loads the list, shows the first image in
 * the given image view and records it as LastSelectedItem. GetView builds or recycles square cells
 * and has Helper load each entry. Only the asset source can be searched: SuggestionsFilter matches
 * names against the typed text and swaps the visible list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Provider;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Runtime;

namespace ModernMemeMaker.Utils
{
    public class NewMemeGalleryAdapter : BaseAdapter, IFilterable
    {
		Context _context;
		List<string> _images;
	    /// <summary>
	    /// Visible subset of _images for the asset source; it starts as the same list and is
	    /// replaced by filter results.
	    /// </summary>
	    List<string> _matchMemes;

        Filter _customFilter;

        bool _isFromInbuiltGallery = true;


        public NewMemeGalleryAdapter(Context c, bool UseInbuiltMemesGallery, ImageView parentImageView)
        {
			_context = c;
            _images = UseInbuiltMemesGallery ? Application.Context.Assets.List(GlobalValues.memesGalleryName).ToList() :
                GetUserGalleryImageIds();

            _isFromInbuiltGallery = UseInbuiltMemesGallery;

            // The gallery source gets no filter, so Filter returns null for it.
            _customFilter = _isFromInbuiltGallery ? new SuggestionsFilter(this) : null;

            _matchMemes = _isFromInbuiltGallery ? _images : null;

            // Must run after _isFromInbuiltGallery and _matchMemes are set, because MemesList
            // reads both.
            LoadInitialImage(parentImageView);

		}

        /// <summary>
        /// The list actually shown: the full list for the gallery source, and the filtered list for
        /// the asset source.
        /// </summary>
        private List<string> MemesList
        {
            get
            {
                if (!_isFromInbuiltGallery)
                {
                    return _images;
                }
                return _matchMemes;
            }
        }
        
        public string LastSelectedItem { get; set; }

		#region implemented abstract members of BaseAdapter

		public override int Count
		{
			get
			{
                return MemesList.Count;
			}
		}

		public override Java.Lang.Object GetItem(int position)
		{
            return MemesList[position];
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
		    ImageView imageView;

			if (convertView == null)
			{
				// if it's not recycled, initialize some attributes
			    float densityMultiplier = parent.Context.Resources.DisplayMetrics.Density;
			    // Cells are 100 density-independent pixels square; at density 2.0 that is 200 by
			    // 200 physical pixels.
			    int px = (int)(100 * densityMultiplier);
			    int px_height = (int)(100 * densityMultiplier);

				imageView = new ImageView(_context);
			    imageView.LayoutParameters = new AbsListView.LayoutParams(px, px_height);
				imageView.SetScaleType(ImageView.ScaleType.FitXy);
				imageView.SetPadding(0, 0, 0, 0);

			}
			else
			{
				imageView = (ImageView)convertView;
			}

            Helper.LoadFitImageIntoImageView(MemesList[position], _isFromInbuiltGallery, imageView);
			return imageView;
		}

		#endregion

        private void LoadInitialImage(ImageView imageView)
        {
            if (MemesList != null && MemesList.Count > 0)
            {
                Helper.LoadImageIntoImageView(MemesList[0], _isFromInbuiltGallery, imageView);

                LastSelectedItem = MemesList[0];
            }
            else
            {
                // An empty source clears the preview to transparent and leaves LastSelectedItem
                // unset.
                imageView.SetImageResource(Android.Resource.Color.Transparent);
            }
        }

        List<string> GetUserGalleryImageIds()
        {
            var list = new List<string>();
            string imageId = null;
			
            global::Android.Net.Uri uri = MediaStore.Images.Media.ExternalContentUri;
            string[] projection = { MediaStore.Images.Media.InterfaceConsts.Id };

            Android.Database.ICursor cursor = _context.ContentResolver.Query(uri, projection, null, null, null);
            int columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Id);

           
			try
			{
				while (cursor.MoveToNext())
				{
					imageId = cursor.GetString(columnIndex);
                    list.Add(imageId);
				}
			}
			finally
			{
				cursor.Close();
			}
            // The query passes no sort order, and reversing the list puts the last rows returned
            // first.
            list.Reverse();
			
			return list;
        }

        public Filter Filter { get { return _customFilter; } }

        public void ResetSearch()
        {
            // Points the visible list back at the full asset list; filtering builds new lists and
            // does not modify this one.
            _matchMemes = _images;
            NotifyDataSetChanged();
        }

        private class SuggestionsFilter : Filter
        {
            readonly NewMemeGalleryAdapter _adapter;

            public SuggestionsFilter(NewMemeGalleryAdapter adapter)
            {
                _adapter = adapter;
            }

            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                var results = new FilterResults();

                // An empty constraint leaves Values null, which PublishResults treats as a reset.
                if (!string.IsNullOrEmpty(constraint.ToString()))
                {
                    //Matches for the current constraint
                    var matches = new List<string>();

                    string upperConstraint = constraint.ToString().ToUpper();
                    foreach (var item in _adapter._images)
                    {
                        // checks whether ItemName contains constraint or not
                        if (item.Split('.')[0].Trim().ToUpper().Contains(upperConstraint))
                        {
                            matches.Add(item);
                        }
                    }
                    //fill the result with the current constraint matches
                    results.Values = matches.ToArray();
                    // The matches travel as a string array, which PublishResults casts back to a
                    // list.
                    results.Count = matches.Count;
                }
                return results;
            }

            protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
            {
                // The list is swapped on the UI thread that reads it; empty results (an empty
                // constraint) restore the full list.
                if (results.Values == null)
                {
                    _adapter.ResetSearch();
                    return;
                }
                _adapter._matchMemes = ((string[])results.Values).ToList();
                _adapter.NotifyDataSetChanged();
            }
        }
    }
}
