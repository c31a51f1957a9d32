// Stand-in of the Picasso image loader (Square.Picasso) for the phone stand-in: it decodes the
// picture of an asset, content or file URI into the ImageView, scaled to the view with Fit().
using Android.Content;
using Android.Graphics;
using Android.Widget;
using StandIn;

namespace Square.Picasso
{
    public sealed class Picasso : Java.Lang.Object
    {
        private readonly Context context;

        private Picasso(Context context) { this.context = context; }

        /// <summary>
        /// A new instance on each call, where Picasso.with returns one shared instance.
        /// </summary>
        public static Picasso With(Context context) => new Picasso(context);

        public RequestCreator Load(string path) => new RequestCreator(context, Android.Net.Uri.Parse(path.Contains("://") ? path : "file://" + path));

        public RequestCreator Load(Android.Net.Uri uri) => new RequestCreator(context, uri);
    }

    public sealed class RequestCreator : Java.Lang.Object
    {
        private const string AssetPrefix = "/android_asset/";
        private readonly Context context;
        private readonly Android.Net.Uri uri;
        private bool fit;

        internal RequestCreator(Context context, Android.Net.Uri uri)
        {
            this.context = context;
            this.uri = uri;
        }

        public RequestCreator Fit()
        {
            fit = true;
            return this;
        }

        /// <summary>
        /// Decodes and sets the picture at once on the calling thread, whereas Picasso loads it in
        /// the background and sets it later.
        /// </summary>
        public void Into(ImageView target)
        {
            Bitmap bitmap = null;
            try
            {
                if (uri.Scheme == "file" && uri.Path.StartsWith(AssetPrefix))
                {
                    using var stream = context.Assets.Open(uri.Path.Substring(AssetPrefix.Length));
                    bitmap = BitmapFactory.DecodeStream(stream);
                }
                else
                {
                    using var stream = context.ContentResolver.OpenInputStream(uri);
                    bitmap = BitmapFactory.DecodeStream(stream);
                }
            }
            catch (Java.IO.IOException e)
            {
                Phone.Current.Write("picasso: " + e.Message);
            }
            var size = target.LayoutParameters;
            if (bitmap != null && fit && size != null && size.Width > 0 && size.Height > 0)
            {
                var matrix = new Matrix();
                matrix.PostScale((float)size.Width / bitmap.Width, (float)size.Height / bitmap.Height);
                bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
            }
            target.SetImageBitmap(bitmap);
        }
    }
}
