// Stand-in of android.media's scanner for the phone stand-in: scanned files join the media store.
using Android.Content;
using StandIn;

namespace Android.Media
{
    public sealed class MediaScannerConnection : Java.Lang.Object
    {
        public interface IOnScanCompletedListener
        {
        }

        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            foreach (var path in paths)
            {
                long id = Phone.Current.AddMedia(path);
                Phone.Current.Write("media scanner: " + path + " is image " + id);
            }
        }
    }
}

namespace Android.Media.Effect
{
    /// <summary>Named by the app's usings only.</summary>
    internal sealed class EffectContext
    {
    }
}
