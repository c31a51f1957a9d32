// Stand-in of the mobile ads library (Android.Gms.Ads) for the phone stand-in: no ad network.
// A banner records its request in the phone's log; an interstitial is loaded at once, and showing
// it logs the ad and closes it as a user would.
using Android.Content;
using StandIn;

namespace Android.Gms.Ads
{
    public sealed class AdRequest : Java.Lang.Object
    {
        private readonly string keywords;

        private AdRequest(string keywords) { this.keywords = keywords; }

        public override string ToString() => keywords.Length > 0 ? "keywords=" + keywords : "no keywords";

        public sealed class Builder : Java.Lang.Object
        {
            private string keywords = "";

            public Builder AddTestDevice(string deviceId) => this;

            public Builder AddKeyword(string keyword)
            {
                keywords += (keywords.Length > 0 ? "," : "") + keyword;
                return this;
            }

            public AdRequest Build() => new AdRequest(keywords);
        }
    }

    public abstract class AdListener : Java.Lang.Object
    {
        public virtual void OnAdClosed() { }
    }

    public class AdView : Android.Views.View
    {
        private int requests;

        public AdView(Context context) : base(context) { }

        public void LoadAd(AdRequest request)
        {
            requests++;
            Phone.Current.Write("ad: banner request (" + request + ")");
        }

        internal override string Describe() => " banner requests=" + requests;
    }

    public sealed class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context) { }

        public string AdUnitId { get; set; }

        public AdListener AdListener { get; set; }

        public bool IsLoaded { get; private set; }

        public void LoadAd(AdRequest request) => IsLoaded = true;

        public void Show()
        {
            if (!IsLoaded)
                return;
            IsLoaded = false;
            Phone.Current.Write("ad: interstitial shown and closed");
            Phone.Current.Post(() => AdListener?.OnAdClosed());
        }
    }
}
