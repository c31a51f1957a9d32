// Stand-in of Android's LayoutInflater for the phone stand-in: it reads Resources/layout/NAME.xml
// and makes the stand-in view for each element, with id, text, hint, visibility and size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Widget;
using StandIn;

namespace Android.Views
{
    public sealed class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private static readonly Dictionary<string, Func<Context, View>> Kinds = new Dictionary<string, Func<Context, View>>
        {
            ["LinearLayout"] = c => new LinearLayout(c),
            ["RelativeLayout"] = c => new RelativeLayout(c),
            ["FrameLayout"] = c => new FrameLayout(c),
            ["ScrollView"] = c => new ScrollView(c),
            ["TextView"] = c => new TextView(c),
            ["EditText"] = c => new EditText(c),
            ["Button"] = c => new Button(c),
            ["ImageButton"] = c => new ImageButton(c),
            ["ImageView"] = c => new ImageView(c),
            ["Spinner"] = c => new Spinner(c),
            ["GridView"] = c => new GridView(c),
            ["ListView"] = c => new ListView(c),
            ["ProgressBar"] = c => new ProgressBar(c),
            ["View"] = c => new View(c),
            ["android.support.v4.view.ViewPager"] = c => new Android.Support.V4.View.ViewPager(c),
            ["com.google.android.gms.ads.AdView"] = c => new Android.Gms.Ads.AdView(c),
            ["com.theartofdev.edmodo.cropper.CropImageView"] = c => new Com.Theartofdev.Edmodo.Cropper.CropImageView(c),
        };

        private readonly Context context;

        internal LayoutInflater(Context context) { this.context = context; }

        /// <summary>
        /// This always returns the inflated view and uses root only to attach to it, unlike
        /// Android, which returns root when root is given and attachToRoot is true, and otherwise
        /// uses root to make the layout parameters.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Inflate(resource);
            if (attachToRoot && root != null)
                root.AddView(view);
            return view;
        }

        internal View Inflate(int resource)
        {
            var (kind, name) = Phone.Current.ResourceName(resource);
            if (kind != "Layout")
                throw new ArgumentException("no layout resource " + resource);
            return Inflate(name);
        }

        private View Inflate(string name) => Make(XDocument.Load(Phone.Current.ResourcePath("layout", name + ".xml")).Root);

        private View Make(XElement e)
        {
            var tag = e.Name.LocalName;
            View view;
            if (tag == "include")
            {
                var layout = ((string)e.Attribute("layout")).Substring("@layout/".Length);
                view = Inflate(layout);
            }
            else
            {
                // An unknown tag throws InvalidDataException here, where Android throws
                // InflateException.
                if (!Kinds.TryGetValue(tag, out var make))
                    throw new InvalidDataException("the phone has no view kind " + tag);
                view = make(context);
                view.Kind = tag.Split('.').Last();
            }
            var id = (string)e.Attribute(AndroidNs + "id");
            if (id != null)
            {
                var name = id.Substring(id.IndexOf('/') + 1);
                view.Id = Phone.Current.ResourceId("Id", name);
                if (view.Id == 0)
                    view.Name = name;
            }
            view.Visibility = ((string)e.Attribute(AndroidNs + "visibility")) switch
            {
                "gone" => ViewStates.Gone,
                "invisible" => ViewStates.Invisible,
                _ => view.Visibility,
            };
            int? width = Size((string)e.Attribute(AndroidNs + "layout_width")), height = Size((string)e.Attribute(AndroidNs + "layout_height"));
            if (width != null && height != null)
                view.LayoutParameters = new ViewGroup.LayoutParams(width.Value, height.Value);
            if (view is TextView text)
            {
                text.SetInitialText(Phone.Current.Text((string)e.Attribute(AndroidNs + "text")) ?? "");
                text.Hint = Phone.Current.Text((string)e.Attribute(AndroidNs + "hint"));
            }
            else if (view is ImageButton button)
                button.Label = Phone.Current.Text((string)e.Attribute(AndroidNs + "text"));
            if (view is ViewGroup group && tag != "include")
                foreach (var child in e.Elements())
                    group.AddView(Make(child));
            return view;
        }

        private static int? Size(string value)
        {
            if (value == null)
                return null;
            if (value == "match_parent" || value == "fill_parent")
                return ViewGroup.LayoutParams.MatchParent;
            if (value == "wrap_content")
                return ViewGroup.LayoutParams.WrapContent;
            // A dp or dip size keeps its plain number, so "48dp" gives 48, unlike Android, which
            // scales it by the screen density.
            return int.TryParse(value.Replace("dp", "").Replace("px", "").Replace("dip", ""), out int n) ? n : (int?)null;
        }
    }
}
