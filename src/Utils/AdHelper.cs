/*
 * Builds Google Mobile Ads requests that include a test device id; banner requests also add a set
 * of keywords.
 */
using Android.Gms.Ads;

namespace ModernMemeMaker.Utils
{
    public class AdHelper
    {
        public static void RequestNewInterstitial(InterstitialAd mInterstitialAd)
        {
            var adRequest = new AdRequest.Builder().AddTestDevice("TEST_DEVICE_ID").Build();

            mInterstitialAd.LoadAd(adRequest);
        }

        public static void LoadNewBannerAd(AdView adView)
        {
            // A null view is ignored, such as before the activity has assigned its banner.
            if (adView == null)
                return;

            var adRequest = new AdRequest.Builder().AddKeyword("games").AddKeyword("videogames").AddKeyword("meme")
                .AddKeyword("instagram").AddTestDevice("TEST_DEVICE_ID").Build();
            adView.LoadAd(adRequest);
        }
    }
}
