/*
 * Holds app-wide settings and shared state: gallery naming, image size limits, Android permission
 * names, ad timing, login state and REST endpoint URLs. The endpoint URLs are built once, when the
 * type initializes, from a host that MEMES_API_URL can override, so changing that variable
 * afterwards has no effect. Several URLs are composite format strings whose {0} and {1} slots must
 * be filled with string.Format before use.
 */
using System;
using ModernMemeMaker.Classes;

namespace ModernMemeMaker
{
    static class GlobalValues
    {
        public const string AppName = "ModernMemeMaker";
        public const string instagramHandle = "ModernMemeMaker";

        public const string memesGalleryName = "memes-gallery";
        /// <summary>
        /// Yields "memes-gallery/", the gallery name with a trailing separator.
        /// </summary>
        public const string memesGalleryPath = memesGalleryName + "/";

        public const int maxWidth = 1024;
        public const int maxHeight = 1024;

        /// <summary>
        /// Android API level 23 is the level at which runtime permission requests began.
        /// </summary>
        public const int PermissionNeededSDKVersion = 23;
        public const int requestPermissionsId = 0;

        public const int amountMemesPerPage = 30;

        /// <summary>
        /// readonly only stops the field from being reassigned; the array's elements can still be
        /// overwritten.
        /// </summary>
        public static readonly string[] permissionsNeeded = new string[]
        {
            "android.permission.WRITE_EXTERNAL_STORAGE",
            "android.permission.READ_EXTERNAL_STORAGE",
            "android.permission.INTERNET",
            "android.permission.ACCESS_NETWORK_STATE"
        };

        /// <summary>
        /// Mutable statics rather than constants, so a change made anywhere is seen by every
        /// reader.
        /// </summary>
        public static float lineSpacing = 1.03f;
        public static int newLinePadding = 10;


        // Ads
        public const string testDeviceHash = "<test-device-hash>";
        public const string interstitialAdUnitId = "<interstitial-ad-unit-id>";
        public const string interstitialTestAdUnitId = "ca-app-pub-3940256099942544/1033173712";
        public const double interstitialIntervalSeconds = 30;
        /// <summary>
        /// Set once at type initialization, in local time.
        /// </summary>
        public static DateTime lastInterstitialShown = DateTime.Now;
        public static int memesSeen = 0;

        // LogIn & Rest
        public const string accountStorePassword = "<account-store-password>";
        public static bool logInProcessed = true;
        public static Person loggedInUser = null;
        public static bool hasCreatedAMeme = false;

        /// <summary>
        /// The fallback applies only when MEMES_STORAGE is unset; an empty value is kept as it is.
        /// </summary>
        public static readonly string storageConnectionString = Environment.GetEnvironmentVariable("MEMES_STORAGE") ?? "DefaultEndpointsProtocol=https;AccountName=<storage-account-name>;AccountKey=<storage-account-key>;EndpointSuffix=core.windows.net";

        // API
        /// <summary>
        /// The API's host, from MEMES_API_URL when it is set.
        /// </summary>
        private static readonly string ApiHost = Environment.GetEnvironmentVariable("MEMES_API_URL") ?? "https://memesapi.example";

        /// <summary>
        /// Static initializers run in textual order, so ApiHost must stay declared above these
        /// fields, or they would be built from null into bare paths.
        /// </summary>
        public static readonly string UserLogInUrl = ApiHost + "/api/people/login";
        public static readonly string GetUserProfileUrl = ApiHost + "/api/people/profile/{0}";

        public static readonly string InsertCommunityMemeUrl = ApiHost + "/api/communitymemes/insert";
        public static readonly string VisualizeCommunityMemeUrl = ApiHost + "/api/communitymemes/visualize/{0}"; //{0} -> community meme id
        public static readonly string GetCommunityMemeUrlById = ApiHost + "/api/communitymemes/get/{0}";
        public static readonly string GetPendingCommunityMemesUrl = ApiHost + "/api/communitymemes/get/pending/{0}"; //{0} -> admin id
        /// <summary>
        /// For example, string.Format(GetHotCommunityMemesUrl, 2, amountMemesPerPage) gives the
        /// host followed by "/api/communitymemes/hot/2/30".
        /// </summary>
        public static readonly string GetHotCommunityMemesUrl = ApiHost + "/api/communitymemes/hot/{0}/{1}"; // {0} -> PageNumber, {1} -> PageSize
        public static readonly string GetNewCommunityMemesUrl = ApiHost + "/api/communitymemes/new/{0}/{1}"; // {0} -> PageNumber, {1} -> PageSize
        public static readonly string GetBestOfCommunityMemesUrl = ApiHost + "/api/communitymemes/best/{0}/{1}"; // {0} -> PageNumber, {1} -> PageSize
        public static readonly string UpvoteCommunityMemeUrl = ApiHost + "/api/communitymemes/upvote/{0}";
        public static readonly string DownvoteCommunityMemeUrl = ApiHost + "/api/communitymemes/downvote/{0}";
        /// <summary>
        /// The {0} slot takes the list of meme ids to look up.
        /// </summary>
        public static readonly string GetUserActionsFromMemesIdListUrl = ApiHost + "/api/useractions/get/fromlist/{0}";

        public static readonly string GetTop10UsersUrl = ApiHost + "/api/people/top10";

        // Privacy Policy
        public const string PrivacyPolicyUrl = "https://memesstorage.example/communitymemes/Privacy%20Policy%20Play%20Store.html";
    }
}
