using Android.Widget;
using StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ModernMemeMaker.Tests
{
    /// <summary>A new phone on its own data folder, with the app loaded, as a new user has it.</summary>
    static class AppPhone
    {
        public static Phone New()
        {
            var root = Path.Combine(Path.GetTempPath(), "mmm-tests", Guid.NewGuid().ToString("N"));
            GlobalValues.loggedInUser = null;
            return new Phone(typeof(Resource).Assembly, root);
        }

        public static Android.Graphics.Bitmap Picture(this Phone phone, string id) => phone.Find<ImageView>(id)?.Bitmap;
    }
}
