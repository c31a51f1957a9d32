/*
 * An adapter for the meme gallery list, backed by asset file names, with a search filter. It keeps
 * the full list in memeNames and the visible subset in matchMemes, and GetView and Count read only
 * matchMemes. SuggestionsFilter builds the matching names off the UI thread and swaps them in
 * PublishResults, and ResetSearch points matchMemes back at the full list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Gms.Ads;
using Android.Views;
using Android.Widget;
using Dmax.Dialog;
using Java.Lang;

namespace ModernMemeMaker
{
	public class MemeGalleryAdapter : ArrayAdapter<string>, IFilterable
	{
		Activity context;
		List<string> memeNames;
		/// <summary>
		/// At first this is the same list object as memeNames; a search replaces it with a new list
		/// and ResetSearch shares it again.
		/// </summary>
		public List<string> matchMemes;
		Filter customFilter;

		public MemeGalleryAdapter(Activity context, List<string> memeNames) : base(context, Resource.Layout.CustomListView, Resource.Id.list_item,
		                                                        memeNames)
		{
			this.context = context;
			customFilter = new SuggestionsFilter(this);
			this.memeNames = memeNames;
			matchMemes = memeNames;
		}

		class SuggestionsFilter : Filter 
		{
			readonly MemeGalleryAdapter _adapter;
			
			public SuggestionsFilter(MemeGalleryAdapter adapter)
			{
				_adapter = adapter;
			}
			
			protected override FilterResults PerformFiltering(ICharSequence constraint)
			{
				var results = new FilterResults();

				// An empty constraint builds no filtered list, so the results stay empty and
				// publishing them restores the full list.
				if (!string.IsNullOrEmpty(constraint.ToString()))
				{
					var newListSuggestions = new List<string>();
					var input = constraint.ToString();
					
					foreach (var asset in _adapter.memeNames)
					{
						// format to match results (image.png) => (image)
						if(asset.Split('.')[0].Trim().ToUpper().Contains(input))
							newListSuggestions.Add(asset);
					}
					
					results.Values = newListSuggestions.ToArray();
					results.Count = newListSuggestions.Count;
				}
				
				return results;
			}

			protected override void PublishResults(ICharSequence constraint, FilterResults results)
			{
				// The list is swapped here, on the UI thread that reads it, and not on the
				// filter's worker thread.
				if (results.Values == null)
				{
					// No values means an empty constraint, so the full list is restored.
					_adapter.ResetSearch();
					return;
				}
				_adapter.matchMemes = ((string[])results.Values).ToList();
				_adapter.NotifyDataSetChanged();   
			}
		}

		public override View GetView(int position, View view, ViewGroup parent)
		{
			var v = view;
			if (v == null) 
			{
				v = context.LayoutInflater.Inflate(Resource.Layout.CustomListView, parent,
				                                   false);
			}

			var nameTextView = (TextView)v.FindViewById(Resource.Id.list_item);
			var photoImageView = (ImageView)v.FindViewById(Resource.Id.list_image);
			// Shows the name up to the first dot in upper case, for example "doge.jpg" as "DOGE".
			nameTextView.Text = matchMemes[position].Split('.')[0].ToUpper();
			Square.Picasso.Picasso.With(context).Load("file:///android_asset/" + GlobalValues.memesGalleryPath + matchMemes[position]).Into(photoImageView);
			return v;
		}
		
		/// <summary>
		/// Overridden so the list shows the filtered names and not the list passed to the base
		/// ArrayAdapter.
		/// </summary>
		public override int Count
		{
			get { return matchMemes.Count; }
		}
		
		public override Filter Filter
		{
			get
			{
				return customFilter;
			}
		}

		public void ResetSearch()
		{
			matchMemes = memeNames;
			NotifyDataSetChanged();
		}
	}
}
