// Stand-in of Android's adapters and adapter views for the phone stand-in: lists, grids and
// spinners filled from an adapter, their item events, and Filter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Views;
using StandIn;

namespace Android.Widget
{
    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action DataSetChanged;

        public abstract int Count { get; }

        public virtual bool IsEmpty => Count == 0;

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => DataSetChanged?.Invoke();
    }

    public interface IFilterable
    {
        Filter Filter { get; }
    }

    public class ArrayAdapter<T> : BaseAdapter, IFilterable
    {
        private readonly Context context;
        private readonly int resource;
        private readonly int textViewResourceId;
        private readonly IList<T> objects;

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
        {
            this.context = context;
            this.resource = resource;
            this.textViewResourceId = textViewResourceId;
            this.objects = objects;
        }

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : this(context, textViewResourceId, 0, objects) { }

        public override int Count => objects.Count;

        /// <summary>
        /// The item is turned into its string, so a null item gives null, unlike Android, which
        /// returns the stored object itself.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) => objects[position]?.ToString();

        public override long GetItemId(int position) => position;

        /// <summary>
        /// No filter is made, unlike Android, whose ArrayAdapter filters its items by prefix.
        /// </summary>
        public virtual Filter Filter => null;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null)
                view = resource == Android.Resource.Layout.SimpleSpinnerDropDownItem ? new TextView(context) : new LayoutInflater(context).Inflate(resource, parent, false);
            // With no text view id, a view that is not a TextView is left without text, unlike
            // Android, which throws IllegalStateException.
            var text = textViewResourceId != 0 ? view.FindViewById<TextView>(textViewResourceId) : view as TextView;
            text?.SetInitialText(objects[position]?.ToString());
            return view;
        }
    }

    public class Filter : Java.Lang.Object
    {
        protected virtual FilterResults PerformFiltering(Java.Lang.ICharSequence constraint) => new FilterResults();

        protected virtual void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results) { }

        /// <summary>Filters later on the UI thread, then publishes, as Android does after its worker.</summary>
        public void InvokeFilter(Java.Lang.ICharSequence constraint) =>
            Phone.Current.Post(() => PublishResults(constraint, PerformFiltering(constraint)));

        public void InvokeFilter(string constraint) => InvokeFilter(new Java.Lang.String(constraint));

        public class FilterResults : Java.Lang.Object
        {
            public Java.Lang.Object Values { get; set; }

            public int Count { get; set; }
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        private BaseAdapter adapter;

        protected AdapterView(Context context) : base(context) { }

        public virtual BaseAdapter Adapter
        {
            get => adapter;
            set => adapter = value;
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        internal int ItemClickHandlers => ItemClick?.GetInvocationList().Length ?? 0;

        /// <summary>
        /// Here and in RaiseItemSelected the event's view is null, unlike Android, which passes the
        /// item's view.
        /// </summary>
        internal void PerformItemClick(int position) =>
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, null, position, position));

        internal void RaiseItemSelected(int position) =>
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, position));

        /// <summary>Each item as its view shows it: its texts and picture sizes.</summary>
        internal override string Describe()
        {
            var sb = new StringBuilder();
            int count = adapter?.Count ?? 0;
            sb.Append(" items=").Append(count);
            for (int i = 0; i < count; i++)
            {
                var view = adapter.GetView(i, null, this);
                var parts = view.Descendants().Select(v => v is TextView t ? "\"" + t.Text + "\"" : v is ImageView m && m.Bitmap != null ? "picture " + m.Bitmap.Width + "x" + m.Bitmap.Height : null).Where(p => p != null).ToList();
                if (!parts.Any(p => p.StartsWith("\"")) && adapter.GetItem(i) != null)
                    parts.Insert(0, "\"" + adapter.GetItem(i) + "\"");
                sb.Append("\n      [").Append(i).Append("] ").Append(string.Join(" ", parts));
            }
            return sb.ToString();
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class AbsListView : AdapterView
    {
        public AbsListView(Context context) : base(context) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
    }

    /// <summary>A spinner raises ItemSelected, posted, for position 0 once its adapter is set and
    /// for each selection of another position.</summary>
    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }

        public int SelectedItemPosition { get; private set; } = -1;

        /// <summary>The position that ItemSelected was last raised for.</summary>
        private int notifiedPosition = -1;

        public override BaseAdapter Adapter
        {
            get => base.Adapter;
            set
            {
                base.Adapter = value;
                SelectedItemPosition = notifiedPosition = -1;
                if (value != null && value.Count > 0)
                    SetSelection(0);
            }
        }

        /// <summary>As on Android, the selections made before the spinner's next layout (the
        /// posted work) raise one ItemSelected, for the last of them.</summary>
        public void SetSelection(int position)
        {
            if (position == SelectedItemPosition)
                return;
            SelectedItemPosition = position;
            Phone.Current.Post(() =>
            {
                if (SelectedItemPosition == notifiedPosition)
                    return;
                notifiedPosition = SelectedItemPosition;
                RaiseItemSelected(notifiedPosition);
            });
        }

        internal override string Describe()
        {
            int count = Adapter?.Count ?? 0;
            var items = Enumerable.Range(0, count).Select(i => (i == SelectedItemPosition ? "*" : "") + Adapter.GetItem(i));
            return " [" + string.Join(" | ", items) + "]";
        }
    }

    public class PopupMenu : Java.Lang.Object
    {
        private readonly Java.Lang.Object mPopup = new Java.Lang.Object();
        private readonly List<(int id, string title)> items = new List<(int, string)>();

        /// <summary>
        /// The anchor is ignored and Show keeps the menu as the phone's one popup, unlike Android,
        /// which places it by the anchor view.
        /// </summary>
        public PopupMenu(Context context, View anchor) { Owner = context as Android.App.Activity ?? Phone.Current.Top; }

        internal Android.App.Activity Owner { get; }

        internal IReadOnlyList<(int id, string title)> Items => items;

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        /// <summary>Reads the menu XML named by the resource (in menu/, or in layout/ for the two
        /// menus the app names through Resource.Layout).</summary>
        public void Inflate(int menuRes)
        {
            var phone = Phone.Current;
            var (kind, name) = phone.ResourceName(menuRes);
            var file = phone.ResourcePath(kind == "Menu" ? "menu" : "layout", name + ".xml");
            System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
            // Items of submenus join the one flat list here, unlike Android, which builds them
            // into submenus.
            foreach (var item in System.Xml.Linq.XDocument.Load(file).Descendants("item"))
            {
                var id = (string)item.Attribute(android + "id");
                items.Add((phone.ResourceId("Id", id.Substring(id.IndexOf('/') + 1)), phone.Text((string)item.Attribute(android + "title"))));
            }
        }

        public void Show() => Phone.Current.Popup = this;

        internal void Click(int id)
        {
            var phone = Phone.Current;
            if (!items.Any(i => i.id == id))
                throw new InvalidOperationException("the menu has no such item");
            phone.Popup = null;
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, new MenuItem(id)));
        }

        private sealed class MenuItem : Java.Lang.Object, IMenuItem
        {
            internal MenuItem(int id) { ItemId = id; }

            public int ItemId { get; }
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }
    }
}
