// Stand-in of Android's shared preferences for the phone stand-in: one XML file per name in the
// app's data folder, in Android's own format.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using StandIn;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);
        bool Commit();
    }

    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        private static readonly object Gate = new object();
        private readonly string file;
        private XElement pending;

        internal SharedPreferences(string name)
        {
            file = Path.Combine(Phone.Current.AppData, "shared_prefs", name + ".xml");
        }

        private XElement Load()
        {
            lock (Gate)
                return File.Exists(file) ? XDocument.Load(file).Root : new XElement("map");
        }

        private XElement Entry(XElement map, string key) => map.Elements().FirstOrDefault(e => (string)e.Attribute("name") == key);

        /// <summary>
        /// Here, as in GetBoolean and GetInt, an entry stored as another type gives the default;
        /// Android throws ClassCastException.
        /// </summary>
        public string GetString(string key, string defValue)
        {
            var e = Entry(Load(), key);
            return e != null && e.Name == "string" ? e.Value : defValue;
        }

        public bool GetBoolean(string key, bool defValue)
        {
            var e = Entry(Load(), key);
            return e != null && e.Name == "boolean" ? (bool)e.Attribute("value") : defValue;
        }

        public int GetInt(string key, int defValue)
        {
            var e = Entry(Load(), key);
            return e != null && e.Name == "int" ? (int)e.Attribute("value") : defValue;
        }

        internal bool Contains(string key) => Entry(Load(), key) != null;

        public ISharedPreferencesEditor Edit() => Editor();

        internal SharedPreferences Editor()
        {
            pending = Load();
            return this;
        }

        private SharedPreferences Put(string kind, string key, object value)
        {
            Entry(pending, key)?.Remove();
            pending.Add(kind == "string" ? new XElement(kind, new XAttribute("name", key), value)
                : new XElement(kind, new XAttribute("name", key), new XAttribute("value", value)));
            return this;
        }

        public ISharedPreferencesEditor PutInt(string key, int value) => Put("int", key, value);

        internal SharedPreferences PutString(string key, string value) => Put("string", key, value);

        internal SharedPreferences PutBoolean(string key, bool value) => Put("boolean", key, value ? "true" : "false");

        public bool Commit()
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                new XDocument(pending).Save(file);
            }
            return true;
        }
    }
}
