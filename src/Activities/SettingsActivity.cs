/*
 * Shows the preference screen built from Resource.Xml.preferences inside a fragment, and adds
 * behaviour on top. Tapping the privacy policy entry opens a web page. The "always upload" and
 * "never ask" checkboxes are made mutually exclusive. Settings are reloaded into SettingsValues
 * when the user leaves with Back.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ModernMemeMaker.Classes;
using ModernMemeMaker.Utils;
using Microsoft.WindowsAzure.Storage.Blob;
using Square.Picasso;
using TextView = Android.Widget.TextView;

namespace ModernMemeMaker.Activities
{
    [Activity(Label = "Modern Memes")]
    public class SettingsActivity:PreferenceActivity
    {
        public class MyPreferenceFragment : PreferenceFragment
        {
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                AddPreferencesFromResource(Resource.Xml.preferences);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            MyPreferenceFragment pref = new MyPreferenceFragment();
            FragmentManager.BeginTransaction().Replace(Android.Resource.Id.Content, pref).Commit();
            // Forces the commit to run now, so the fragment has added its preferences before
            // FindPreference is called below.
            FragmentManager.ExecutePendingTransactions();
            pref.FindPreference("pref_key_privacyPolicyButton").PreferenceClick += delegate
            {
                Android.Net.Uri uri = Android.Net.Uri.Parse("https://privacy.example/communitymemes/Privacy%20Policy%20Play%20Store.html");
                Intent intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
            };
            CheckBoxPreference alwaysUploadCheckBox = (CheckBoxPreference)pref.FindPreference("pref_alwaysUpload");
            CheckBoxPreference neverAskUploadCheckBox = (CheckBoxPreference)pref.FindPreference("pref_neverAskUpload");
            // Checking either upload option clears the other, so the two are never left checked
            // together through clicks.
            neverAskUploadCheckBox.PreferenceClick += delegate
            {
                if (neverAskUploadCheckBox.Checked)
                    alwaysUploadCheckBox.Checked = false;
            };
            alwaysUploadCheckBox.PreferenceClick += delegate
            {
                if (alwaysUploadCheckBox.Checked)
                    neverAskUploadCheckBox.Checked = false;
            };
        }

        public override void OnBackPressed()
        {
            // Reloads the stored settings before leaving, so changes made here take effect.
            SettingsValues.RetrieveSettings();
            base.OnBackPressed();
        }
    }
}
