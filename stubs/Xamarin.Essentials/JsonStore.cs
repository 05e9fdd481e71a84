// Part of the stand-in for the Xamarin.Essentials library: a key-value store kept in a JSON file in
// the data folder, behind Preferences and SecureStorage. The file is read on first use and written
// on each change.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    internal class JsonStore
    {
        readonly object locker = new object();
        readonly string fileName;
        string path;
        JObject values;

        public JsonStore(string fileName)
        {
            this.fileName = fileName;
        }

        public bool ContainsKey(string key)
        {
            lock (locker)
            {
                return Values.ContainsKey(key);
            }
        }

        public T Get<T>(string key, T defaultValue)
        {
            lock (locker)
            {
                var value = Values[key];
                return value == null ? defaultValue : value.ToObject<T>();
            }
        }

        public void Set(string key, JToken value)
        {
            lock (locker)
            {
                Values[key] = value;
                Save();
            }
        }

        public void Remove(string key)
        {
            lock (locker)
            {
                if (Values.Remove(key))
                    Save();
            }
        }

        JObject Values
        {
            get
            {
                if (values == null)
                {
                    path = Path.Combine(DataFolder.Get(), fileName);
                    values = File.Exists(path) ? Read(path) : new JObject();
                }
                return values;
            }
        }

        static JObject Read(string path)
        {
            // Strings stay strings: a stored text that looks like a date must come back as written.
            using (var reader = new JsonTextReader(File.OpenText(path)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, values.ToString(Formatting.Indented));
        }
    }
}
