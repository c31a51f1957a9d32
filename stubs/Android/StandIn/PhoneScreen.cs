// The phone stand-in's screen and touch: finding the views shown, acting on them as a user would,
// and printing what the screen shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Preferences;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public sealed partial class Phone
    {
        /// <summary>The windows shown, topmost first: dialogs of the top activity, then its content.</summary>
        private IEnumerable<View> Windows()
        {
            var top = Top;
            foreach (var d in Dialogs.Where(d => d.Owner == top).Reverse())
                if (d.Content != null)
                    yield return d.Content;
            if (top?.Content != null)
                yield return top.Content;
        }

        /// <summary>The shown view with that Resource.Id name, topmost window first.</summary>
        public View Find(string idName)
        {
            foreach (var window in Windows())
            {
                var v = window.Descendants().FirstOrDefault(x => x.IdName == idName && x.IsShown);
                if (v != null)
                    return v;
            }
            return null;
        }

        public T Find<T>(string idName) where T : View => Find(idName) as T;

        private View Shown(string idName) => Find(idName) ?? throw new InvalidOperationException(idName + " is not on the screen");

        private Preference Pref(string key) => (Top as PreferenceActivity)?.Preferences().FirstOrDefault(p => p.Key == key);

        public void Tap(string idName)
        {
            var pref = Pref(idName);
            if (pref != null && Find(idName) == null)
            {
                Do(() => pref.PerformClick());
                return;
            }
            var v = Shown(idName);
            Do(() =>
            {
                if (v is EditText)
                    v.RequestFocus();
                v.PerformClick();
            });
        }

        /// <summary>Clears the field and types the text into it a key at a time.</summary>
        public void Type(string idName, string text)
        {
            var field = Shown(idName) as TextView ?? throw new InvalidOperationException(idName + " is not a text field");
            Do(() =>
            {
                field.RequestFocus();
                field.Text = "";
                foreach (char c in text)
                    field.Text = field.Text + c;
            });
        }

        /// <summary>Chooses a position in a spinner.</summary>
        public void Select(string idName, int position)
        {
            var spinner = Shown(idName) as Spinner ?? throw new InvalidOperationException(idName + " is not a spinner");
            Do(() => spinner.SetSelection(position));
        }

        /// <summary>Taps an item of a list or grid.</summary>
        public void Item(string idName, int position)
        {
            var list = Shown(idName) as AdapterView ?? throw new InvalidOperationException(idName + " is not a list");
            if (position < 0 || position >= (list.Adapter?.Count ?? 0))
                throw new InvalidOperationException(idName + " has no item " + position);
            Do(() => list.PerformItemClick(position));
        }

        /// <summary>Taps an item of the popup menu shown.</summary>
        public void Menu(string idName)
        {
            var popup = Popup ?? throw new InvalidOperationException("no menu is shown");
            int id = ResourceId("Id", idName);
            Do(() => popup.Click(id));
        }

        /// <summary>Taps a button of the alert dialog shown.</summary>
        public void Button(string text)
        {
            var dialog = Dialogs.LastOrDefault(d => d.Owner == Top) as AlertDialog ?? throw new InvalidOperationException("no alert dialog is shown");
            Do(() => dialog.Click(text));
        }

        public void Back()
        {
            if (Picker != null)
            {
                Cancel();
                return;
            }
            Do(() =>
            {
                var dialog = Dialogs.LastOrDefault(d => d.Owner == Top);
                // Back only drops the popup here and runs no PopupMenu method, so no dismiss
                // listener is called, unlike Android.
                if (Popup != null)
                    Popup = null;
                else if (dialog != null)
                {
                    // A cancelable dialog gets Dismiss here, whereas Android's Dialog calls
                    // cancel() on Back, which runs the OnCancelListener before dismissing.
                    if (dialog.Cancelable)
                        dialog.Dismiss();
                }
                else
                    Top?.OnBackPressed();
            });
        }

        /// <summary>Sets the crop window of the cropper shown.</summary>
        public void Crop(int x, int y, int width, int height)
        {
            var cropper = Top?.Content?.Descendants().OfType<Com.Theartofdev.Edmodo.Cropper.CropImageView>().FirstOrDefault()
                ?? throw new InvalidOperationException("no cropper is shown");
            Do(() => cropper.Crop(x, y, width, height));
        }

        /// <summary>Sets a preference of the settings screen shown, as its editor would.</summary>
        public void Set(string key, string value)
        {
            var pref = Pref(key) ?? throw new InvalidOperationException("no preference " + key + " is shown");
            Do(() => pref.SetFromUser(value));
        }

        /// <summary>Saves the picture an ImageView shows as a PNG file.</summary>
        public void Save(string idName, string file)
        {
            var view = Shown(idName) as ImageView ?? throw new InvalidOperationException(idName + " is not an image view");
            var bitmap = view.Bitmap ?? throw new InvalidOperationException(idName + " shows no picture");
            bitmap.SavePng(file);
        }

        public void SetOnline(bool online)
        {
            Online = online;
            Write(online ? "network: online" : "network: offline");
        }

        /// <summary>What the screen shows: the top activity, then any dialog or popup over it.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            var top = Top;
            if (top == null)
                return "(no activity: the app is closed)\n";
            sb.Append("== ").Append(top.GetType().Name).Append('\n');
            if (top is PreferenceActivity settings)
                foreach (var p in settings.Preferences())
                    sb.Append("  pref ").Append(p.Key).Append(" (").Append(p.GetType().Name).Append(") \"").Append(p.Title).Append("\" = ").Append(p.ValueText()).Append('\n');
            if (top.Content != null)
                Print(sb, top.Content, 1);
            foreach (var d in Dialogs.Where(d => d.Owner == top))
            {
                sb.Append("== dialog").Append(d.Describe()).Append('\n');
                if (d.Content != null)
                    Print(sb, d.Content, 1);
            }
            if (Popup != null)
            {
                sb.Append("== menu\n");
                foreach (var (id, title) in Popup.Items)
                    sb.Append("  ").Append(ResourceName(id).name).Append(" \"").Append(title).Append("\"\n");
            }
            if (Picker != null)
                sb.Append("== picker: ").Append(string.Join(", ", Media().Select(m => System.IO.Path.GetRelativePath(SdCard, m.path)))).Append('\n');
            return sb.ToString();
        }

        private static void Print(StringBuilder sb, View v, int depth)
        {
            bool gone = v.Visibility == ViewStates.Gone;
            if (v.IdName != null || v.Describe().Length > 0)
            {
                sb.Append(new string(' ', depth * 2)).Append(v.IdName ?? "-").Append(" (").Append(v.Kind).Append(')');
                if (v.Visibility != ViewStates.Visible)
                    sb.Append(' ').Append(v.Visibility.ToString().ToLowerInvariant());
                if (!gone)
                    sb.Append(v.Describe());
                sb.Append('\n');
                depth++;
            }
            if (!gone && v is ViewGroup g)
                foreach (var c in g.Children)
                    Print(sb, c, depth);
        }
    }
}
