// The stand-in of the Android phone that the app runs on: its data folder, UI thread, activity
// stack, permissions, network switch, picker, media store and log. Tests and stubs/Device drive it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public sealed partial class Phone
    {
        public static Phone Current { get; private set; }

        /// <summary>The phone's data folder: app data, shared preferences, accounts, sdcard.</summary>
        public string Root { get; }
        public string SdCard => Path.Combine(Root, "sdcard");
        public string AppData => Path.Combine(Root, "data", PackageName);
        public string PackageName { get; }
        internal string AppDir { get; }
        internal Assembly App { get; }
        internal Android.App.Application AppContext { get; }

        /// <summary>What ConnectivityManager reports.</summary>
        public bool Online { get; set; } = true;
        /// <summary>The answer to permission requests (a test may deny them).</summary>
        public bool GrantPermissions { get; set; } = true;

        internal readonly UiLoop Loop = new UiLoop();
        internal readonly List<Activity> Stack = new List<Activity>();
        internal readonly List<Dialog> Dialogs = new List<Dialog>();
        internal readonly HashSet<string> Granted = new HashSet<string>();
        internal PopupMenu Popup;
        internal (Activity activity, int requestCode)? Picker;
        internal View Focus;
        private readonly List<string> log = new List<string>();
        private int logRead;

        public IReadOnlyList<Exception> Crashes => Loop.Crashes;

        public Phone(Assembly app, string root = null)
        {
            App = app;
            AppDir = Path.GetDirectoryName(app.Location);
            Root = Path.GetFullPath(root ?? System.Environment.GetEnvironmentVariable("DEVICE_ROOT") ?? "device");
            var manifest = XDocument.Load(Path.Combine(AppDir, "Properties", "AndroidManifest.xml"));
            PackageName = (string)manifest.Root.Attribute("package");
            Directory.CreateDirectory(Path.Combine(SdCard, "Pictures"));
            Directory.CreateDirectory(Path.Combine(AppData, "files"));
            Directory.CreateDirectory(Path.Combine(AppData, "cache"));
            // As on Android, the app's temporary folder is its cache folder.
            System.Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(AppData, "cache") + "/");
            Current = this;
            AppContext = new Android.App.Application();
            IndexMedia();
        }

        // ---- log --------------------------------------------------------------------------------

        internal void Write(string line)
        {
            lock (log)
                log.Add(line);
        }

        public IReadOnlyList<string> Log
        {
            get { lock (log) return log.ToList(); }
        }

        /// <summary>The log lines written since the last call.</summary>
        public IReadOnlyList<string> NewLogLines()
        {
            lock (log)
            {
                var lines = log.Skip(logRead).ToList();
                logRead = log.Count;
                return lines;
            }
        }

        // ---- UI thread ----------------------------------------------------------------------------

        public void Post(Action action) => Loop.Enqueue(action);

        public void PostDelayed(Action action, long delayMs) => Loop.Enqueue(action, delayMs);

        /// <summary>Runs the UI thread until nothing is left to do.</summary>
        public void RunUntilIdle(int timeoutMs = 30000) => Loop.Pump(null, 150, timeoutMs);

        /// <summary>Runs the UI thread until the condition holds; false on time-out.</summary>
        public bool RunUntil(Func<bool> condition, int timeoutMs = 30000) => Loop.Pump(condition, 0, timeoutMs);

        /// <summary>Runs an action on the UI thread, then runs until idle.</summary>
        public void Do(Action action)
        {
            Post(action);
            RunUntilIdle();
        }

        // ---- resources --------------------------------------------------------------------------

        private Dictionary<(string kind, string name), int> resourceIds;
        private Dictionary<int, (string kind, string name)> resourceNames;

        private void LoadResourceTable()
        {
            if (resourceIds != null)
                return;
            resourceIds = new Dictionary<(string, string), int>();
            resourceNames = new Dictionary<int, (string, string)>();
            var resource = App.GetTypes().First(t => t.Name == "Resource" && t.DeclaringType == null);
            foreach (var kind in resource.GetNestedTypes())
                foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    int value = (int)f.GetValue(null);
                    resourceIds[(kind.Name, f.Name)] = value;
                    resourceNames[value] = (kind.Name, f.Name);
                }
        }

        internal int ResourceId(string kind, string name)
        {
            LoadResourceTable();
            return resourceIds.TryGetValue((kind, name), out int id) ? id : 0;
        }

        internal (string kind, string name) ResourceName(int id)
        {
            LoadResourceTable();
            return resourceNames.TryGetValue(id, out var n) ? n : (null, null);
        }

        internal string ResourcePath(params string[] parts) => Path.Combine(new[] { AppDir, "Resources" }.Concat(parts).ToArray());

        private Dictionary<string, string> strings;
        private Dictionary<string, string[]> arrays;

        /// <summary>A literal, or the value of "@string/NAME" from Resources/values.</summary>
        internal string Text(string value)
        {
            if (value == null || !value.StartsWith("@string/"))
                return value;
            LoadValues();
            return strings.TryGetValue(value.Substring(8), out var s) ? s : value;
        }

        internal string[] Array(string value)
        {
            if (value == null || !value.StartsWith("@array/"))
                return new string[0];
            LoadValues();
            return arrays.TryGetValue(value.Substring(7), out var a) ? a : new string[0];
        }

        private void LoadValues()
        {
            if (strings != null)
                return;
            strings = new Dictionary<string, string>();
            arrays = new Dictionary<string, string[]>();
            var dir = ResourcePath("values");
            if (!Directory.Exists(dir))
                return;
            foreach (var file in Directory.GetFiles(dir, "*.xml"))
                foreach (var e in XDocument.Load(file).Root.Elements())
                {
                    // Element text is taken as written, whereas Android also resolves backslash
                    // escapes such as \n and \', strips enclosing double quotes and resolves
                    // @string references in array items.
                    if (e.Name.LocalName == "string")
                        strings[(string)e.Attribute("name")] = e.Value;
                    else if (e.Name.LocalName == "string-array")
                        arrays[(string)e.Attribute("name")] = e.Elements("item").Select(i => i.Value).ToArray();
                }
        }

        // ---- activities -------------------------------------------------------------------------

        public Activity Top => Stack.LastOrDefault(a => !a.Finishing);

        /// <summary>Starts the app's launcher activity of that class name.</summary>
        public Activity Launch(string name)
        {
            var type = App.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (type == null)
                throw new ArgumentException("no launcher activity named " + name);
            Do(() => StartActivity(null, new Intent(AppContext, type), -1));
            return Top;
        }

        private static ActivityAttribute Attr(Type t) => t.GetCustomAttribute<ActivityAttribute>() ?? new ActivityAttribute();

        internal void StartActivity(Context from, Intent intent, int requestCode)
        {
            if (intent.Component == null)
            {
                LeaveApp(from as Activity, intent, requestCode);
                return;
            }
            var type = intent.Component;
            var attr = Attr(type);
            var flags = intent.Flags;
            var existing = Stack.LastOrDefault(a => a.GetType() == type && !a.Finishing);
            var top = Top;
            Write("start " + type.Name + (flags != 0 ? " (" + flags + ")" : ""));

            if (existing != null && (attr.LaunchMode == LaunchMode.SingleInstance || attr.LaunchMode == LaunchMode.SingleTask
                || (flags & ActivityFlags.ClearTop) != 0))
            {
                if (attr.LaunchMode != LaunchMode.SingleInstance)
                    foreach (var above in Stack.Skip(Stack.IndexOf(existing) + 1).ToList())
                        Remove(above);
                // Only the declared launch mode is checked, so with ClearTop plus the SingleTop
                // intent flag the existing activity is still recreated, whereas Android hands the
                // intent to it through OnNewIntent.
                if ((flags & ActivityFlags.ClearTop) != 0 && attr.LaunchMode == LaunchMode.Standard)
                {
                    Remove(existing);
                    Create(type, intent, from, requestCode);
                    return;
                }
                Reuse(existing, intent, top);
                return;
            }
            if (existing != null && existing == top && attr.LaunchMode == LaunchMode.SingleTop)
            {
                existing.PerformNewIntent(intent);
                return;
            }
            if (existing != null && (flags & ActivityFlags.ReorderToFront) != 0)
            {
                Reuse(existing, intent, top);
                return;
            }
            Create(type, intent, from, requestCode);
        }

        private void Create(Type type, Intent intent, Context from, int requestCode)
        {
            var below = Top;
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            activity.Caller = from as Activity;
            activity.RequestCode = requestCode;
            activity.NoHistory = Attr(type).NoHistory || (intent.Flags & ActivityFlags.NoHistory) != 0;
            Stack.Add(activity);
            activity.PerformCreate();
            // An activity that finishes in OnCreate is neither started nor resumed, as on Android.
            if (!activity.Finishing)
            {
                activity.PerformStart();
                activity.PerformResume();
            }
            Leave(below);
        }

        /// <summary>The running activity gets the new intent (OnNewIntent) and comes to the front,
        /// unless it finished there.</summary>
        private void Reuse(Activity activity, Intent intent, Activity top)
        {
            activity.PerformNewIntent(intent);
            if (!activity.Finishing)
                BringToFront(activity, top);
        }

        private void BringToFront(Activity activity, Activity top)
        {
            if (activity == top)
                return;
            Stack.Remove(activity);
            Stack.Add(activity);
            activity.PerformStart();
            activity.PerformResume();
            Leave(top);
        }

        /// <summary>The activity that was on top leaves the screen; a no-history one is finished.</summary>
        private void Leave(Activity previous)
        {
            if (previous != null && previous != Top && previous.NoHistory)
                Remove(previous);
        }

        internal void Finish(Activity activity)
        {
            if (activity.Finishing)
                return;
            activity.Finishing = true;
            Post(() => Remove(activity));
        }

        private void Remove(Activity activity)
        {
            bool wasTop = Stack.LastOrDefault() == activity;
            activity.Finishing = true;
            if (!Stack.Remove(activity))
                return;
            Write("finish " + activity.GetType().Name);
            Dialogs.RemoveAll(d => d.Owner == activity);
            if (Popup != null && Popup.Owner == activity)
                Popup = null;
            var caller = activity.Caller;
            if (caller != null && activity.RequestCode >= 0 && Stack.Contains(caller))
                caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            if (wasTop && Top != null && Stack.LastOrDefault() == Top)
            {
                Top.PerformStart();
                Top.PerformResume();
            }
        }

        /// <summary>Intents that leave the app: the picker, a share chooser, a web page.</summary>
        private void LeaveApp(Activity from, Intent intent, int requestCode)
        {
            var target = intent.Action == Intent.ActionChooser ? intent.ChooserTarget : intent;
            if (target.Action == Intent.ActionGetContent && (target.MimeType ?? "").StartsWith("image/"))
            {
                Picker = (from, requestCode);
                Write("picker open: pick PATH (a picture under sdcard/) or cancel");
                return;
            }
            // A market: link always fails here, as on a phone with no store app installed.
            if (target.Data != null && target.Data.Scheme == "market")
                throw new ActivityNotFoundException("No Activity found to handle Intent { act=" + target.Action + " dat=" + target.Data + " }");
            // Any other intent leaving the app is only logged and nothing opens, whereas Android
            // would open another app over this one, or throw ActivityNotFoundException when none
            // handles the intent.
            Write("intent " + (intent.Action == Intent.ActionChooser ? "chooser \"" + intent.ChooserTitle + "\" " : "") + target.Describe());
        }

        // ---- permissions ------------------------------------------------------------------------

        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Write("permissions asked: " + string.Join(", ", permissions) + (GrantPermissions ? " (granted)" : " (denied)"));
            Post(() =>
            {
                // Every permission gets the same answer from GrantPermissions, even one already in
                // Granted, whereas Android returns an already granted permission as granted
                // without asking.
                var results = permissions.Select(p => GrantPermissions ? Permission.Granted : Permission.Denied).ToArray();
                if (GrantPermissions)
                    Granted.UnionWith(permissions);
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
            });
        }
    }
}
