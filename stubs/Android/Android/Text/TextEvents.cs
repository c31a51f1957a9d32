// Stand-in of the text-change events of Android's TextView (TextWatcher) for the phone stand-in.
using System;
using System.Collections.Generic;

namespace Android.Text
{
    public interface IEditable : Java.Lang.ICharSequence
    {
    }

    public class TextChangedEventArgs : EventArgs
    {
        internal TextChangedEventArgs(string text) { Text = text; }

        public IEnumerable<char> Text { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        internal AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }

        public IEditable Editable { get; }
    }

    /// <summary>The text field's own buffer: it reads what the field holds now.</summary>
    internal sealed class LiveEditable : Java.Lang.Object, IEditable
    {
        private readonly Android.Widget.TextView view;

        internal LiveEditable(Android.Widget.TextView view) { this.view = view; }

        public override string ToString() => view.Text;
    }
}
