// Stand-in of Android's View and ViewGroup for the phone stand-in: the view tree that the layouts
// make, with ids, visibility, focus, clicks and posts to the UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using StandIn;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    public enum FocusSearchDirection
    {
        Down = 130,
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }

        public int Id { get; set; }

        public ViewStates Visibility { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>
        /// Always null, unlike Android, where an attached view gives its window's token.
        /// </summary>
        public Android.OS.IBinder WindowToken => null;

        internal ViewGroup ParentGroup { get; set; }

        internal string Kind { get; set; }

        internal string Name { get; set; }

        /// <summary>The Resource.Id name of the view, as the phone prints and finds it.</summary>
        internal string IdName => Name ?? (Id != 0 ? Phone.Current.ResourceName(Id).name : null);

        internal int Background { get; private set; }

        internal bool IsIn(View root)
        {
            for (var v = this; v != null; v = v.ParentGroup)
                if (v == root)
                    return true;
            return false;
        }

        internal bool IsShown
        {
            get
            {
                for (var v = this; v != null; v = v.ParentGroup)
                    if (v.Visibility != ViewStates.Visible)
                        return false;
                return true;
            }
        }

        public event EventHandler Click;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>
        /// Any view, hidden or not, takes focus and gets true, unlike Android, which returns false
        /// for a view that can't take focus.
        /// </summary>
        public bool RequestFocus()
        {
            var phone = Phone.Current;
            var previous = phone.Focus;
            if (previous == this)
                return true;
            phone.Focus = this;
            previous?.FocusChange?.Invoke(previous, new FocusChangeEventArgs(false));
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public void ClearFocus()
        {
            var phone = Phone.Current;
            if (phone.Focus != this)
                return;
            phone.Focus = null;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        public void SetBackgroundResource(int resid) => Background = resid;

        /// <summary>
        /// This and SetPadding keep nothing, unlike Android.
        /// </summary>
        public void SetBackgroundColor(Color color) { }

        public void SetPadding(int left, int top, int right, int bottom) { }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Phone.Current.PostDelayed(action, delayMillis);
            return true;
        }

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public View FindViewById(int id) => Descendants().FirstOrDefault(v => v.Id == id);

        internal IEnumerable<View> Descendants()
        {
            yield return this;
            if (this is ViewGroup g)
                foreach (var c in g.Children.ToList())
                    foreach (var d in c.Descendants())
                        yield return d;
        }

        /// <summary>What the screen prints after the view's id and kind.</summary>
        internal virtual string Describe() => Background != 0 ? " background=" + Phone.Current.ResourceName(Background).name : "";

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }

            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        internal IReadOnlyList<View> Children => children;

        /// <summary>
        /// A child that already has a parent is added without a check and stays in its old group's
        /// list, unlike Android, which throws IllegalStateException.
        /// </summary>
        internal void AddView(View child)
        {
            child.ParentGroup = this;
            children.Add(child);
        }

        internal void RemoveAllViews()
        {
            foreach (var c in children)
                c.ParentGroup = null;
            children.Clear();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }
}

namespace Android.Views.InputMethods
{
    public sealed class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, int flags) => true;
    }
}
