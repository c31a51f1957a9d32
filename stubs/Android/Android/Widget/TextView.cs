// Stand-in of Android's text and picture widgets for the phone stand-in: TextView, EditText,
// Button, ImageView, ImageButton, ProgressBar and the plain layouts.
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        private string text = "";

        public TextView(Context context) : base(context) { }

        /// <summary>Setting the text raises TextChanged and AfterTextChanged, as Android's watchers.</summary>
        public string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(text));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new LiveEditable(this)));
            }
        }

        internal void SetInitialText(string value) => text = value;

        internal string Hint { get; set; }

        internal Color? TextColor { get; private set; }

        public PaintFlags PaintFlags { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public void SetTextColor(Color color) => TextColor = color;

        internal override string Describe() =>
            " \"" + text + "\"" + (text.Length == 0 && Hint != null ? " hint=\"" + Hint + "\"" : "")
            + (TextColor != null ? " color=" + TextColor : "") + ((PaintFlags & PaintFlags.UnderlineText) != 0 ? " underlined" : "")
            + base.Describe();
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        /// <summary>
        /// Empty: the cursor doesn't move and no range check is made, unlike Android, which throws
        /// for an index outside the text.
        /// </summary>
        public void SetSelection(int index) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        internal Bitmap Bitmap { get; private set; }

        public void SetImageBitmap(Bitmap bm) => Bitmap = bm;

        /// <summary>
        /// The picture is cleared rather than set from the resource as Android does, so Describe
        /// prints no picture.
        /// </summary>
        public void SetImageResource(int resId) => Bitmap = null;

        public void SetScaleType(ScaleType scaleType) { }

        internal override string Describe() =>
            (Bitmap != null ? " picture " + Bitmap.Width + "x" + Bitmap.Height : " no picture") + base.Describe();

        public sealed class ScaleType : Java.Lang.Object
        {
            private ScaleType() { }

            public static ScaleType FitXy { get; } = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }

        internal string Label { get; set; }

        internal override string Describe() => (Label != null ? " \"" + Label + "\"" : "") + (Bitmap != null ? base.Describe() : "");
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }

        public bool FullScroll(FocusSearchDirection direction) => true;
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public sealed class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text) { this.text = text; }

        /// <summary>
        /// The duration is ignored, and Show writes the text to the phone's output instead of
        /// showing it on a screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => StandIn.Phone.Current.Write("toast: " + text);
    }
}
