// Stand-in of android.provider for the phone stand-in: the media store's picture table and the
// document URIs that the picker hands back.
using System.Linq;
using Android.Content;
using Android.Graphics;
using StandIn;

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse(Phone.MediaImages);

                public static Bitmap GetBitmap(ContentResolver cr, Android.Net.Uri url)
                {
                    using var stream = cr.OpenInputStream(url);
                    return BitmapFactory.DecodeStream(stream);
                }

                public static class InterfaceConsts
                {
                    public const string Id = "_id";
                }
            }
        }

        public static class Video
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media");
            }
        }

        public static class Audio
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/audio/media");
            }
        }
    }

    public static class DocumentsContract
    {
        private static readonly string[] Providers =
        {
            "com.android.externalstorage.documents", "com.android.providers.downloads.documents", Phone.MediaDocuments,
        };

        public static bool IsDocumentUri(Context context, Android.Net.Uri uri)
        {
            var segments = uri?.PathSegments;
            // The authority must be one of these fixed three and the path exactly document/ID.
            // Android accepts any installed documents provider's authority and also
            // tree/ID/document/ID paths.
            return uri?.Scheme == "content" && Providers.Contains(uri.Authority) && segments.Count == 2 && segments[0] == "document";
        }

        public static string GetDocumentId(Android.Net.Uri documentUri)
        {
            var segments = documentUri.PathSegments;
            if (segments.Count < 2 || segments[0] != "document")
                throw new System.ArgumentException("Invalid URI: " + documentUri);
            return segments[1];
        }
    }
}
