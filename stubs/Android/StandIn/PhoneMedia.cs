// The phone stand-in's external storage and media store: pictures on sdcard/ with their ids, and
// the content URIs that point at them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace StandIn
{
    public sealed partial class Phone
    {
        internal const string MediaImages = "content://media/external/images/media";
        internal const string MediaDocuments = "com.android.providers.media.documents";
        private readonly List<(long id, string path)> media = new List<(long, string)>();

        /// <summary>At start the phone indexes the pictures already on its external storage, oldest first.</summary>
        private void IndexMedia()
        {
            var pictures = Directory.EnumerateFiles(SdCard, "*", SearchOption.AllDirectories)
                .Where(f => new[] { ".jpg", ".jpeg", ".png" }.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(File.GetLastWriteTimeUtc).ThenBy(f => f, StringComparer.Ordinal);
            foreach (var f in pictures)
                AddMedia(f);
        }

        /// <summary>Adds a file to the media store (MediaScannerConnection) and returns its id.</summary>
        internal long AddMedia(string path)
        {
            // The id is ready on return, whereas MediaScannerConnection scans in the background
            // and hands the URI to a callback.
            path = Path.GetFullPath(path);
            lock (media)
            {
                var known = media.FirstOrDefault(m => m.path == path);
                if (known.path != null)
                    return known.id;
                long id = media.Count == 0 ? 1 : media.Max(m => m.id) + 1;
                media.Add((id, path));
                return id;
            }
        }

        internal List<(long id, string path)> Media()
        {
            lock (media)
                return media.Where(m => File.Exists(m.path)).ToList();
        }

        internal string MediaPath(long id) => Media().FirstOrDefault(m => m.id == id).path;

        /// <summary>The file a content: or file: URI stands for, or null.</summary>
        internal string FileOf(Android.Net.Uri uri)
        {
            if (uri == null)
                return null;
            if (uri.Scheme == "file")
                return uri.Path;
            if (uri.Scheme != "content")
                return null;
            var segments = uri.PathSegments;
            if (uri.ToString().StartsWith(MediaImages + "/") && long.TryParse(segments.Last(), out long id))
                return MediaPath(id);
            if (uri.Authority == MediaDocuments && segments.Count == 2 && segments[1].StartsWith("image:")
                && long.TryParse(segments[1].Substring(6), out long docId))
                return MediaPath(docId);
            // The path is joined under the root without checks, whereas Android's FileProvider
            // canonicalizes it and throws SecurityException when it leaves the root.
            if (uri.Authority == PackageName + ".fileprovider" && segments.Count >= 1)
            {
                var root = FileProviderRoots().FirstOrDefault(r => r.name == segments[0]);
                if (root.dir != null)
                    return Path.Combine(new[] { root.dir }.Concat(segments.Skip(1)).ToArray());
            }
            return null;
        }

        /// <summary>The FileProvider's roots from Resources/xml/file_paths.xml.</summary>
        internal List<(string name, string dir)> FileProviderRoots()
        {
            var roots = new List<(string, string)>();
            var file = ResourcePath("xml", "file_paths.xml");
            if (!File.Exists(file))
                return roots;
            foreach (var e in XDocument.Load(file).Root.Elements())
            {
                // Only external-path, cache-path and files-path are read, whereas FileProvider
                // also knows external-files-path and external-cache-path, which are skipped here.
                string baseDir = e.Name.LocalName switch
                {
                    "external-path" => SdCard,
                    "cache-path" => Path.Combine(AppData, "cache"),
                    "files-path" => Path.Combine(AppData, "files"),
                    _ => null,
                };
                if (baseDir != null)
                    roots.Add(((string)e.Attribute("name"), Path.GetFullPath(Path.Combine(baseDir, (string)e.Attribute("path") ?? "."))));
            }
            return roots;
        }

        // ---- the picker ---------------------------------------------------------------------------

        /// <summary>Picks a picture in the open picker: a path under sdcard/ (or absolute).</summary>
        public void Pick(string path)
        {
            if (Picker == null)
                throw new InvalidOperationException("no picker is open");
            var file = Path.IsPathRooted(path) ? path : Path.Combine(SdCard, path.StartsWith("sdcard/") ? path.Substring(7) : path);
            if (!File.Exists(file))
                throw new FileNotFoundException("no such picture on the phone", file);
            long id = AddMedia(file);
            var (activity, code) = Picker.Value;
            Picker = null;
            var data = new Android.Content.Intent();
            data.Data = Android.Net.Uri.Parse("content://" + MediaDocuments + "/document/image%3A" + id);
            Write("picked " + data.Data);
            Do(() => activity?.PerformActivityResult(code, Android.App.Result.Ok, data));
        }

        /// <summary>Closes the open picker without a picture.</summary>
        public void Cancel()
        {
            if (Picker == null)
                throw new InvalidOperationException("no picker is open");
            var (activity, code) = Picker.Value;
            Picker = null;
            Do(() => activity?.PerformActivityResult(code, Android.App.Result.Canceled, null));
        }
    }
}
