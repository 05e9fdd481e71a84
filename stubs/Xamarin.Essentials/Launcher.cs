// Stands in for Xamarin.Essentials.Launcher of the Xamarin.Essentials library: hands a link to the
// phone to open in another app (here: one line on standard output).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            PhoneLog.Write("Launcher.OpenAsync " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri.OriginalString);
    }
}
