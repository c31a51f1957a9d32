// Stand-in of Android's dialogs for the phone stand-in: a Dialog with a layout, and AlertDialog
// with a title, a message, buttons or a list, shown over their activity.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Context = context;
            Owner = context as Activity ?? Phone.Current.Top;
        }

        public Context Context { get; }

        internal Activity Owner { get; }

        internal View Content { get; set; }

        internal bool Cancelable { get; private set; } = true;

        public bool IsShowing => Phone.Current.Dialogs.Contains(this);

        /// <summary>
        /// Always true and does nothing here; Android's dialog window may refuse a feature and
        /// throws once content has been set.
        /// </summary>
        public bool RequestWindowFeature(int featureId) => true;

        public void SetContentView(int layoutResID)
        {
            var root = new FrameLayout(Context);
            root.AddView(new LayoutInflater(Context).Inflate(layoutResID));
            Content = root;
        }

        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);

        public void SetCancelable(bool flag) => Cancelable = flag;

        /// <summary>
        /// The flag is ignored here, while Android's dialog uses it to decide whether a touch
        /// outside cancels it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }

        public void Show()
        {
            if (!IsShowing)
                Phone.Current.Dialogs.Add(this);
        }

        public void Dismiss() => Phone.Current.Dialogs.Remove(this);

        internal virtual string Describe() => "";
    }

    public class AlertDialog : Dialog
    {
        private readonly List<(string text, EventHandler<DialogClickEventArgs> handler, int which)> buttons = new List<(string, EventHandler<DialogClickEventArgs>, int)>();
        private string title, message;

        protected AlertDialog(Context context) : base(context) { }

        public ListView ListView { get; private set; }

        public void SetTitle(string title) => this.title = title;

        public void SetMessage(string message) => this.message = message;

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(text, handler, -1);

        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(text, handler, -2);

        private void SetButton(string text, EventHandler<DialogClickEventArgs> handler, int which)
        {
            buttons.RemoveAll(b => b.which == which);
            buttons.Add((text, handler, which));
        }

        /// <summary>A button runs its handler, then the dialog is dismissed, as on Android.</summary>
        internal void Click(string text)
        {
            var button = buttons.FirstOrDefault(b => b.text == text);
            if (button.text == null)
                throw new InvalidOperationException("the dialog has no button " + text);
            button.handler?.Invoke(this, new DialogClickEventArgs(button.which));
            Dismiss();
        }

        internal override string Describe() =>
            (title != null ? " \"" + title + "\"" : "") + (message != null ? " message=\"" + message + "\"" : "")
            + (buttons.Count > 0 ? " buttons: " + string.Join(", ", buttons.Select(b => "[" + b.text + "]")) : "");

        public class Builder : Java.Lang.Object
        {
            private readonly Context context;
            private string title;
            private BaseAdapter adapter;
            private EventHandler<DialogClickEventArgs> onItem;

            public Builder(Context context) { this.context = context; }

            public Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetAdapter(BaseAdapter adapter, EventHandler<DialogClickEventArgs> handler)
            {
                this.adapter = adapter;
                onItem = handler;
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context);
                dialog.title = title;
                if (adapter != null)
                {
                    var list = new ListView(context) { Name = "list", Kind = "ListView", Adapter = adapter };
                    var handler = onItem;
                    // Until the app sets its own item listener, a tap runs the builder's and dismisses.
                    list.ItemClick += (s, e) =>
                    {
                        if (list.ItemClickHandlers == 1)
                        {
                            handler?.Invoke(dialog, new DialogClickEventArgs(e.Position));
                            dialog.Dismiss();
                        }
                    };
                    var root = new FrameLayout(context);
                    root.AddView(list);
                    dialog.Content = root;
                    dialog.ListView = list;
                }
                return dialog;
            }
        }
    }
}

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }

        public int Which { get; }
    }
}
