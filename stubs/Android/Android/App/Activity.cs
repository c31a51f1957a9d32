// Stand-in of Android's Activity and Application for the phone stand-in: the screen's content
// view, the life cycle that StandIn.Phone drives, results, permissions and the UI thread.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool NoHistory { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Application : Context
    {
        public static Context Context => Phone.Current.AppContext;
    }

    public class Activity : Context
    {
        private FragmentManager fragmentManager;

        public Intent Intent { get; set; }

        internal View Content { get; private set; }
        internal bool Finishing { get; set; }
        internal Activity Caller { get; set; }
        internal int RequestCode { get; set; } = -1;
        internal bool NoHistory { get; set; }
        internal Result ResultCode { get; private set; } = Result.Canceled;
        internal Intent ResultData { get; private set; }

        /// <summary>
        /// Gives the activity itself; on Android the base context is the context the activity
        /// wraps, which is a different object.
        /// </summary>
        public Context BaseContext => this;

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        public View CurrentFocus => Phone.Focus != null && Content != null && Phone.Focus.IsIn(Content) ? Phone.Focus : null;

        public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnStart() { }

        protected virtual void OnResume() { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        protected virtual void OnNewIntent(Intent intent) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// OnCreate always gets a null bundle here, while Android passes the saved state when it
        /// recreates an activity.
        /// </summary>
        internal void PerformCreate() => OnCreate(null);

        internal void PerformStart() => OnStart();

        internal void PerformResume() => OnResume();

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        /// <summary>
        /// Always true and does nothing here; Android reports whether the feature is supported and
        /// throws once content has been added.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID));

        internal void SetContentView(View view)
        {
            var root = new Android.Widget.FrameLayout(this);
            root.Id = Android.Resource.Id.Content;
            root.AddView(view);
            Content = root;
        }

        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);

        public View FindViewById(int id) => Content?.FindViewById(id);

        public void Finish() => Phone.Finish(this);

        public override void StartActivity(Intent intent) => Phone.StartActivity(this, intent, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivity(this, intent, requestCode);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void RequestPermissions(string[] permissions, int requestCode) => Phone.RequestPermissions(this, permissions, requestCode);

        public void RunOnUiThread(Action action)
        {
            if (System.Threading.SynchronizationContext.Current == Phone.Loop)
                action();
            else
                Phone.Post(action);
        }
    }
}
