// Stands in for Xamarin.Essentials.SecureStorage of the Xamarin.Essentials library: the app's secret
// values (PIN, token), kept in securestorage.json in the data folder (QUADAFEN_DATA). Nothing on this
// machine encrypts them.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly JsonStore store = new JsonStore("securestorage.json");

        /// <summary>Null when the key was never set.</summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(store.Get<string>(key, null));

        public static Task SetAsync(string key, string value)
        {
            store.Set(key, value);
            return Task.CompletedTask;
        }
    }
}
