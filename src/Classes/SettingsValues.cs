/*
 * Holds the app settings as static fields with defaults, which ImageMeme reads while drawing.
 * RetrieveSettings overwrites them from the default shared preferences. The watermark values are
 * reloaded only when the watermark is enabled; otherwise they keep their current values.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Preferences;

namespace ModernMemeMaker.Classes
{
    static class SettingsValues
    {
        public static int fontSize = 40;
        public static bool pref_watermark_enabled = false;
        public static string pref_watermark_alias = "";
        public static string pref_watermark_location = "Bottom Right";
        public static Color watermarkColor = Color.Black;
        public static int pref_watermark_fontSize = 10;
        public static int pref_watermark_transparency = 80;
        public static bool pref_key_image_instagramready = false;
        public static bool pref_neverAskUpload = false;
        public static bool pref_alwaysUpload = false;

        public static void RetrieveSettings()
        {
            var settings = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            // List preferences are stored as strings, so the value is parsed; a non-numeric string
            // throws FormatException.
            fontSize = Int32.Parse(settings.GetString("pref_key_fontsize", "40"));
            pref_watermark_enabled = settings.GetBoolean("pref_key_watermark", false);
            // When disabled, this branch is skipped and the alias, location, size, color and
            // transparency stay as before.
            if (pref_watermark_enabled)
            {
                pref_watermark_alias = settings.GetString("pref_key_alias", "");
                pref_watermark_location = settings.GetString("pref_key_watermarklocation", "Bottom right");
                pref_watermark_fontSize = Int32.Parse(settings.GetString("pref_key_watermarkfontsize", "40"));
                string pref_watermarkcolor = settings.GetString("pref_key_watermarkcolor", "Black");
                // Only "Black" and "White" are recognized; any other value leaves the previous
                // color.
                if (pref_watermarkcolor.Equals("Black"))
                    watermarkColor = Color.Black;
                if (pref_watermarkcolor.Equals("White"))
                    watermarkColor = Color.White;
                // Clamped to 0..100 so that DrawWatermark's alpha stays within 0..255.
                pref_watermark_transparency = Int32.Parse(settings.GetString("pref_key_watermarktransparency", "100"));
                if (pref_watermark_transparency > 100) pref_watermark_transparency = 100;
                else if (pref_watermark_transparency < 0) pref_watermark_transparency = 0;
            }
            pref_key_image_instagramready = settings.GetBoolean("pref_key_image_instagramready", false);
            pref_neverAskUpload = settings.GetBoolean("pref_neverAskUpload", false);
            pref_alwaysUpload = settings.GetBoolean("pref_alwaysUpload", false);
        }
    }
}
