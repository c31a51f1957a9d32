// Stand-in of Android's Context for the phone stand-in: the app's files, assets, preferences,
// system services and the way out to other activities, all on StandIn.Phone.
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";

        internal static Phone Phone => Phone.Current;

        public AssetManager Assets => new AssetManager(Path.Combine(Phone.AppDir, "Assets"));

        public ContentResolver ContentResolver => new ContentResolver();

        public string PackageName => Phone.PackageName;

        public Java.IO.File FilesDir => new Java.IO.File(Path.Combine(Phone.AppData, "files"));

        public Context ApplicationContext => Phone.AppContext;

        public Resources Resources => new Resources();

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);

        /// <summary>
        /// Only these two names give a service; every other name gives null, including services
        /// that Android provides.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            ConnectivityService => new Android.Net.ConnectivityManager(),
            InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
            _ => null,
        };

        public Permission CheckSelfPermission(string permission) =>
            Phone.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        public virtual void StartActivity(Intent intent) => Phone.StartActivity(this, intent, -1);
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum LaunchMode
    {
        Standard = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }
}

namespace Android.Content.Res
{
    public sealed class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics();
    }

    /// <summary>The app's Assets folder, as packed into it.</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        private readonly string root;

        internal AssetManager(string root) { this.root = root; }

        public Stream Open(string fileName)
        {
            var path = Path.Combine(root, fileName);
            if (!File.Exists(path))
                throw new Java.IO.IOException(fileName);
            return File.OpenRead(path);
        }

        public string[] List(string path)
        {
            var dir = Path.Combine(root, path);
            if (!Directory.Exists(dir))
                return new string[0];
            var names = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(Directory.GetFileSystemEntries(dir), Path.GetFileName));
            System.Array.Sort(names, System.StringComparer.Ordinal);
            return names;
        }
    }
}

namespace Android.Util
{
    public sealed class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Always 1 here; Android reports the screen's real density.
        /// </summary>
        public float Density => 1f;
    }
}
