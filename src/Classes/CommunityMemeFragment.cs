/*
 * Shows one community meme. NewInstance stores the meme as JSON in the arguments bundle, and
 * OnCreateView restores it, inflates the layout with a visible spinner and starts the blob
 * download. The bitmap goes into the image view and is kept for GetBitmap. The spinner is hidden
 * whether or not the download succeeds.
 */
using Android.App;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using ModernMemeMaker.Utils;
using Newtonsoft.Json;
using System;
using System.Text;
using System.Threading.Tasks;

namespace ModernMemeMaker.Classes
{
    public class CommunityMemeFragment : Android.Support.V4.App.Fragment
    {
        private ImageView imageView;
        private ProgressBar indeterminateProgressBar;

        private const string COMMUNITY_MEME = "communityMeme";

        private CommunityMeme communityMeme;

        private Bitmap memeBitmap;

        public CommunityMemeFragment() { }

        public static CommunityMemeFragment NewInstance(CommunityMeme communityMeme)
        {
            var fragment = new CommunityMemeFragment { Arguments = new Bundle() };
            // Keeping the meme as a JSON string in the arguments lets Android recreate the
            // fragment with the same data, because the bundle survives recreation.
            fragment.Arguments.PutString(COMMUNITY_MEME, JsonConvert.SerializeObject(communityMeme));
            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            this.communityMeme = JsonConvert.DeserializeObject<CommunityMeme>(Arguments.GetString(COMMUNITY_MEME));

            var view = inflater.Inflate(Resource.Layout.fragment_community_meme, container, false);
            indeterminateProgressBar = view.FindViewById<ProgressBar>(Resource.Id.indeterminateProgressBar);
            indeterminateProgressBar.Visibility = ViewStates.Visible;
            imageView = view.FindViewById<ImageView>(Resource.Id.communityMemeImageView);
            DownloadMeme();
            return view;
        }

        private async Task DownloadMeme()
        {
            try
            {
                if (this.communityMeme != null)
                {
                    // A missing blob gives null bytes, which GetBitmapFromBytes turns into a null
                    // bitmap, so the image view is left unchanged.
                    memeBitmap = AzureStorage.GetBitmapFromBytes(await AzureStorage.DownloadFileAsync(this.communityMeme.FileName));
                    if (memeBitmap != null)
                    {
                        imageView.SetImageBitmap(memeBitmap);
                    }
                }
            }
            finally
            {
                indeterminateProgressBar.Visibility = ViewStates.Invisible;
            }
        }

        public Bitmap GetBitmap() { return memeBitmap; }
    }
}
