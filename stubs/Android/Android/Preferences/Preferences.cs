// Stand-in of android.preference for the phone stand-in: the settings screen made from
// Resources/xml/preferences.xml, whose preferences store into the default shared preferences.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using StandIn;

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            context.GetSharedPreferences(Phone.Current.PackageName + "_preferences", FileCreationMode.Private);

        internal static SharedPreferences Default => (SharedPreferences)GetDefaultSharedPreferences(Application.Context);
    }

    public class PreferenceActivity : Activity
    {
        internal IEnumerable<Preference> Preferences() =>
            (FragmentManager.Shown as PreferenceFragment)?.All ?? Enumerable.Empty<Preference>();
    }

    public class PreferenceFragment : Fragment
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        internal readonly List<Preference> All = new List<Preference>();

        public void AddPreferencesFromResource(int preferencesResId)
        {
            var phone = Phone.Current;
            var file = phone.ResourcePath("xml", phone.ResourceName(preferencesResId).name + ".xml");
            foreach (var e in XDocument.Load(file).Root.Descendants())
            {
                // Only these four element names become preferences, in one flat list. Any other
                // element, such as PreferenceCategory or SwitchPreference, is skipped. Android
                // inflates them all into a tree of groups.
                Preference pref = e.Name.LocalName switch
                {
                    "CheckBoxPreference" => new CheckBoxPreference(),
                    "EditTextPreference" => new EditTextPreference(),
                    "ListPreference" => new ListPreference { Values = phone.Array((string)e.Attribute(AndroidNs + "entryValues")) },
                    "Preference" => new Preference(),
                    _ => null,
                };
                if (pref == null)
                    continue;
                pref.Key = (string)e.Attribute(AndroidNs + "key");
                pref.Title = phone.Text((string)e.Attribute(AndroidNs + "title"));
                pref.SetDefault((string)e.Attribute(AndroidNs + "defaultValue"));
                All.Add(pref);
            }
        }

        public Preference FindPreference(string key) => All.FirstOrDefault(p => p.Key == key);
    }

    public class Preference : Java.Lang.Object
    {
        internal string Key { get; set; }

        internal string Title { get; set; }

        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

        /// <summary>As on Android, a preference shown for the first time stores its default value.</summary>
        internal virtual void SetDefault(string value)
        {
            var store = PreferenceManager.Default;
            if (value != null && !store.Contains(Key))
                store.Editor().PutString(Key, value).Commit();
        }

        internal virtual string ValueText() => "";

        internal virtual void SetFromUser(string value) => throw new InvalidOperationException(Key + " has no value to set");

        /// <summary>A tap: the preference's own action first, then the listener.</summary>
        internal virtual void PerformClick() =>
            PreferenceClick?.Invoke(this, new PreferenceClickEventArgs(true, this));

        public class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled, Preference preference)
            {
                Handled = handled;
                Preference = preference;
            }

            public bool Handled { get; set; }

            public Preference Preference { get; }
        }
    }

    public class EditTextPreference : Preference
    {
        internal override string ValueText() => "\"" + PreferenceManager.Default.GetString(Key, "") + "\"";

        internal override void SetFromUser(string value) => PreferenceManager.Default.Editor().PutString(Key, value).Commit();
    }

    /// <summary>
    /// This stub derives ListPreference from EditTextPreference, while on Android it is a
    /// DialogPreference. So a cast to EditTextPreference succeeds here and fails there.
    /// </summary>
    public class ListPreference : EditTextPreference
    {
        internal string[] Values { get; set; }

        internal override string ValueText() => base.ValueText() + " of " + string.Join(" | ", Values);

        internal override void SetFromUser(string value)
        {
            if (!Values.Contains(value))
                throw new InvalidOperationException(Key + " takes one of: " + string.Join(", ", Values));
            base.SetFromUser(value);
        }
    }

    public class CheckBoxPreference : Preference
    {
        public bool Checked
        {
            get => PreferenceManager.Default.GetBoolean(Key, false);
            set => PreferenceManager.Default.Editor().PutBoolean(Key, value).Commit();
        }

        internal override void SetDefault(string value)
        {
            if (value != null && !PreferenceManager.Default.Contains(Key))
                Checked = value == "true";
        }

        internal override string ValueText() => Checked ? "checked" : "unchecked";

        internal override void SetFromUser(string value) => Checked = bool.Parse(value);

        internal override void PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
        }
    }
}
