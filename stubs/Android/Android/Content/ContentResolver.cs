// Stand-in of Android's ContentResolver for the phone stand-in: the media store's pictures
// (columns _id and _data) and streams for media, media-document, FileProvider and file: URIs.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Database;
using StandIn;

namespace Android.Content
{
    public sealed class ContentResolver : Java.Lang.Object
    {
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var phone = Phone.Current;
            var all = phone.Media();
            IEnumerable<(long id, string path)> rows;
            string s = uri.ToString();
            if (s == Phone.MediaImages)
                rows = all;
            else if (s.StartsWith(Phone.MediaImages + "/") && long.TryParse(uri.LastPathSegment, out long one))
                rows = all.Where(m => m.id == one);
            else
                return null;
            // Only the selection "_id=?" with one argument is understood here; Android hands any
            // SQL selection to the provider.
            if (selection == "_id=?" && selectionArgs?.Length == 1)
                rows = rows.Where(m => m.id.ToString() == selectionArgs[0]);
            else if (selection != null)
                throw new System.ArgumentException("unsupported selection " + selection);
            var columns = projection ?? new[] { "_id", "_data" };
            return new Cursor(columns, rows.Select(m => columns.Select(c => c == "_id" ? m.id.ToString() : c == "_data" ? m.path : null).ToArray()).ToList());
        }

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            var file = Phone.Current.FileOf(uri);
            if (file == null || !File.Exists(file))
                throw new Java.IO.IOException("No content provider: " + uri);
            return File.OpenRead(file);
        }

        internal Stream OpenOutputStream(Android.Net.Uri uri)
        {
            var file = Phone.Current.FileOf(uri) ?? throw new Java.IO.IOException("No content provider: " + uri);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            return File.Create(file);
        }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToNext();
        bool MoveToFirst();
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        void Close();
    }

    internal sealed class Cursor : Java.Lang.Object, ICursor
    {
        private readonly string[] columns;
        private readonly List<string[]> rows;
        private int position = -1;

        internal Cursor(string[] columns, List<string[]> rows)
        {
            this.columns = columns;
            this.rows = rows;
        }

        public bool MoveToNext() => ++position < rows.Count;

        public bool MoveToFirst()
        {
            position = 0;
            return rows.Count > 0;
        }

        public int GetColumnIndexOrThrow(string columnName)
        {
            int i = System.Array.IndexOf(columns, columnName);
            if (i < 0)
                throw new System.ArgumentException("column '" + columnName + "' does not exist");
            return i;
        }

        /// <summary>
        /// Reading before MoveToFirst or past the last row throws ArgumentOutOfRangeException here,
        /// where Android throws CursorIndexOutOfBoundsException.
        /// </summary>
        public string GetString(int columnIndex) => rows[position][columnIndex];

        /// <summary>
        /// Does nothing here; on Android a closed cursor releases its data and later reads fail.
        /// </summary>
        public void Close() { }
    }
}
