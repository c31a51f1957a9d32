using Android.Widget;
using StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ModernMemeMaker.Tests
{
    /// <summary>A new phone on its own data folder, with the app loaded, as a new user has it.</summary>
    static class AppPhone
    {
        /// <summary>Taken before the first phone points TMPDIR at its own cache folder.</summary>
        static readonly string Base = Path.Combine(Path.GetTempPath(), "mmm-tests");

        public static Phone New() => On(Path.Combine(Base, Guid.NewGuid().ToString("N")));

        /// <summary>The app started anew (a new process) on that data folder.</summary>
        public static Phone On(string root)
        {
            GlobalValues.loggedInUser = null;
            GlobalValues.logInProcessed = true;
            GlobalValues.hasCreatedAMeme = false;
            GlobalValues.lastInterstitialShown = DateTime.Now;
            GlobalValues.memesSeen = 0;
            return new Phone(typeof(Resource).Assembly, root);
        }

        /// <summary>Puts a picture of that size on the phone's sdcard/Pictures, in its media store.</summary>
        public static string PutPicture(this Phone phone, string name, int width, int height)
        {
            var bitmap = Android.Graphics.Bitmap.CreateBitmap(width, height, Android.Graphics.Bitmap.Config.Argb8888);
            new Android.Graphics.Canvas(bitmap).DrawColor(Android.Graphics.Color.Green);
            var path = Path.Combine(phone.SdCard, "Pictures", name);
            using (var file = File.Create(path))
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, file);
            phone.AddMedia(path);
            return path;
        }

        /// <summary>Makes the memes' folder, Pictures/ModernMemeMaker, one that takes no files, as a
        /// storage that refuses writes.</summary>
        public static void RefusePictureWrites(this Phone phone)
        {
            var folder = Path.Combine(phone.SdCard, "Pictures", "ModernMemeMaker");
            Directory.Delete(folder);
            Directory.CreateSymbolicLink(folder, "/proc");
        }

        /// <summary>The texts of a list's rows, as the adapter's views show them.</summary>
        public static List<string> Rows(this Phone phone, string id)
        {
            var list = phone.Find<AdapterView>(id);
            return Enumerable.Range(0, list.Adapter.Count)
                .Select(i => list.Adapter.GetView(i, null, list).Descendants().OfType<TextView>().First().Text).ToList();
        }

        public static (int, int) Size(this Android.Graphics.Bitmap bitmap) => (bitmap.Width, bitmap.Height);

        public static Android.Graphics.Bitmap Picture(this Phone phone, string id) => phone.Find<ImageView>(id)?.Bitmap;
    }
}
