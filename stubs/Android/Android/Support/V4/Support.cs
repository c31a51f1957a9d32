// Stand-in of the Android support library v4 for the phone stand-in: FragmentActivity and its
// fragments, the ViewPager with its adapters, and FileProvider.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.Support.V4.App
{
    public class FragmentActivity : Android.App.Activity
    {
        private FragmentManager supportFragmentManager;

        public FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManager(this);
    }

    public sealed class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(FragmentActivity activity) { Activity = activity; }

        internal FragmentActivity Activity { get; }
    }

    public class Fragment : Java.Lang.Object
    {
        public Bundle Arguments { get; set; }

        internal Android.Views.View View { get; set; }

        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
    }

    public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        protected FragmentStatePagerAdapter(FragmentManager fm) { Manager = fm; }

        internal FragmentManager Manager { get; }

        public abstract Fragment GetItem(int position);
    }
}

namespace Android.Support.V4.View
{
    using Android.Support.V4.App;

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        internal event Action DataSetChanged;

        public abstract int Count { get; }

        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;

        public void NotifyDataSetChanged() => DataSetChanged?.Invoke();
    }

    /// <summary>Shows one page at a time: the fragment its adapter makes for the current item.</summary>
    public class ViewPager : ViewGroup
    {
        private PagerAdapter adapter;
        private int currentItem;
        /// <summary>
        /// Fragments stay cached until the adapter changes or Refresh drops them, while Android's
        /// FragmentStatePagerAdapter destroys far pages and saves their state.
        /// </summary>
        private readonly Dictionary<int, Fragment> pages = new Dictionary<int, Fragment>();

        public ViewPager(Context context) : base(context) { }

        /// <summary>
        /// Stored but ignored here: only the current page is created, while Android also keeps this
        /// many pages on each side.
        /// </summary>
        public int OffscreenPageLimit { get; set; }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                    adapter.DataSetChanged -= Refresh;
                adapter = value;
                pages.Clear();
                currentItem = 0;
                if (adapter != null)
                    adapter.DataSetChanged += Refresh;
                ShowPage();
            }
        }

        public int CurrentItem
        {
            get => currentItem;
            set => SetCurrentItem(value, true);
        }

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            int count = adapter?.Count ?? 0;
            item = Math.Max(0, Math.Min(item, count - 1));
            if (count == 0 || item == currentItem)
                return;
            currentItem = item;
            ShowPage();
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        private void Refresh()
        {
            foreach (var (position, fragment) in pages.ToList())
                if (position >= adapter.Count || adapter.GetItemPosition(fragment) == PagerAdapter.PositionNone)
                    pages.Remove(position);
            currentItem = Math.Max(0, Math.Min(currentItem, adapter.Count - 1));
            ShowPage();
        }

        private void ShowPage()
        {
            RemoveAllViews();
            // No page appears for an adapter that is not a FragmentStatePagerAdapter, unlike
            // Android, which asks any adapter through instantiateItem.
            if (adapter is not FragmentStatePagerAdapter fragments || adapter.Count == 0)
                return;
            if (!pages.TryGetValue(currentItem, out var fragment))
            {
                fragment = fragments.GetItem(currentItem);
                pages[currentItem] = fragment;
                fragment.View = fragment.OnCreateView(new LayoutInflater(Context), this, null);
            }
            if (fragment.View != null)
                AddView(fragment.View);
        }

        internal override string Describe() =>
            adapter == null ? " (no adapter)" : " page " + (adapter.Count == 0 ? 0 : currentItem + 1) + " of " + adapter.Count;

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }

            public int Position { get; }
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class FileProvider
    {
        /// <summary>content://AUTHORITY/ROOT/PATH for a file under one of the roots of
        /// Resources/xml/file_paths.xml, as the app's manifest names it.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var path = file.AbsolutePath;
            // The first listed root containing the path, as given, wins here, while Android uses
            // the canonical path and the longest matching root.
            foreach (var (name, dir) in Phone.Current.FileProviderRoots())
                if (path.StartsWith(dir.TrimEnd('/') + "/"))
                {
                    var relative = Path.GetRelativePath(dir, path).Split('/').Select(Uri.EscapeDataString);
                    return Android.Net.Uri.Parse("content://" + authority + "/" + name + "/" + string.Join("/", relative));
                }
            throw new ArgumentException("Failed to find configured root that contains " + path);
        }
    }
}
