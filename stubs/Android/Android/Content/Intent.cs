// Stand-in of Android's Intent for the phone stand-in: the activity class or action it names,
// its data, type, flags and extras.
using System;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        NoHistory = 0x40000000,
        ClearTop = 0x4000000,
        ReorderToFront = 0x20000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        internal const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraLocalOnly = "android.intent.extra.LOCAL_ONLY";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraText = "android.intent.extra.TEXT";

        private readonly Bundle extras = new Bundle();

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// packageContext is ignored here; Android takes the component's package name from it.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type; }

        internal Type Component { get; }
        internal string Action { get; private set; }
        internal string MimeType { get; private set; }
        internal ActivityFlags Flags { get; private set; }
        internal Intent ChooserTarget { get; private set; }
        internal string ChooserTitle { get; private set; }

        public Android.Net.Uri Data { get; set; }

        public Bundle Extras => extras;

        /// <summary>
        /// The data is kept here; Android's setType clears the data, and setting the data clears
        /// the type.
        /// </summary>
        public Intent SetType(string type)
        {
            MimeType = type;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        private Intent Put(string name, object value)
        {
            extras.Put(name, value);
            return this;
        }

        public string GetStringExtra(string name) => extras.Get(name) as string;

        public bool GetBooleanExtra(string name, bool defaultValue) => extras.Get(name) is bool b ? b : defaultValue;

        public int GetIntExtra(string name, int defaultValue) => extras.Get(name) is int i ? i : defaultValue;

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser) { ChooserTarget = target, ChooserTitle = title };

        /// <summary>The intent as the phone's log writes it.</summary>
        internal string Describe() =>
            "act=" + Action + (MimeType != null ? " type=" + MimeType : "") + (Data != null ? " dat=" + Data : "")
            + string.Concat(extras.Keys.Select(k => " " + k + "=" + extras.Get(k)));
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) =>
            Android.Net.Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
    }
}
