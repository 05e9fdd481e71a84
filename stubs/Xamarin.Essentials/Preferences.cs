// Stands in for Xamarin.Essentials.Preferences of the Xamarin.Essentials library: the app's
// settings, kept in preferences.json in the data folder (QUADAFEN_DATA). Only the value types that
// the app stores (string, bool, int, DateTime) are offered.
using System;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly JsonStore store = new JsonStore("preferences.json");

        public static bool ContainsKey(string key) => store.ContainsKey(key);

        public static void Remove(string key) => store.Remove(key);

        public static string Get(string key, string defaultValue) => store.Get(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => store.Get(key, defaultValue);

        public static int Get(string key, int defaultValue) => store.Get(key, defaultValue);

        /// <summary>Dates are kept as DateTime.ToBinary, so their Kind comes back too.</summary>
        public static DateTime Get(string key, DateTime defaultValue) => DateTime.FromBinary(store.Get(key, defaultValue.ToBinary()));

        /// <summary>As on the phone, setting null removes the key.</summary>
        public static void Set(string key, string value)
        {
            if (value == null)
                store.Remove(key);
            else
                store.Set(key, value);
        }

        public static void Set(string key, bool value) => store.Set(key, value);

        public static void Set(string key, int value) => store.Set(key, value);

        public static void Set(string key, DateTime value) => store.Set(key, value.ToBinary());
    }
}
