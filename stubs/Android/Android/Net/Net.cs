// Stand-in of android.net for the phone stand-in: Uri, and the connectivity that the phone's
// Online switch reports.
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string text;

        private Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>
        /// This stub escapes pathSegment, so a '/' or '%' in it turns into %2F or %25; Android's
        /// withAppendedPath appends the segment as already encoded.
        /// </summary>
        public static Uri WithAppendedPath(Uri baseUri, string pathSegment) =>
            new Uri(baseUri.text.TrimEnd('/') + "/" + System.Uri.EscapeDataString(pathSegment));

        public string Scheme
        {
            get
            {
                int i = text.IndexOf(':');
                return i > 0 ? text.Substring(0, i) : null;
            }
        }

        private string AfterScheme => Scheme == null ? text : text.Substring(Scheme.Length + 1);

        public string Authority
        {
            get
            {
                var rest = AfterScheme;
                if (!rest.StartsWith("//"))
                    return null;
                rest = rest.Substring(2);
                int end = rest.IndexOfAny(new[] { '/', '?', '#' });
                return end < 0 ? rest : rest.Substring(0, end);
            }
        }

        private string RawPath
        {
            get
            {
                var rest = AfterScheme;
                if (rest.StartsWith("//"))
                {
                    rest = rest.Substring(2);
                    int slash = rest.IndexOf('/');
                    rest = slash < 0 ? "" : rest.Substring(slash);
                }
                int q = rest.IndexOfAny(new[] { '?', '#' });
                return q < 0 ? rest : rest.Substring(0, q);
            }
        }

        public string Path => System.Uri.UnescapeDataString(RawPath);

        internal IList<string> PathSegments =>
            RawPath.Split('/').Where(s => s.Length > 0).Select(System.Uri.UnescapeDataString).ToList();

        public string LastPathSegment => PathSegments.LastOrDefault();

        public override string ToString() => text;
    }

    public sealed class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => Phone.Current.Online ? new NetworkInfo() : null;
    }

    public sealed class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => Phone.Current.Online;
    }
}
