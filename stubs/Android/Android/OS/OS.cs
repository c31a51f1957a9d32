// Stand-in of android.os for the phone stand-in: Bundle, the build version, the external storage
// folders and StrictMode.
using System.Collections.Generic;
using System.IO;
using StandIn;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal IEnumerable<string> Keys => values.Keys;

        internal void Put(string key, object value) => values[key] = value;

        internal object Get(string key) => values.TryGetValue(key, out var v) ? v : null;

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => Get(key) as string;
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        M = 23,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The phone runs Android 9 (API 28).</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)28;
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Phone.Current.SdCard);

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(Path.Combine(Phone.Current.SdCard, type));
    }

    public static class StrictMode
    {
        /// <summary>
        /// The policy is ignored in this stub, while Android applies it to the whole process, so no
        /// violation is ever detected or reported here.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy) { }

        public sealed class VmPolicy : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }
}
