/*
 * Opens the given app URL with the system launcher. The call is not awaited, and a malformed URL
 * throws from the Uri constructor.
 */
using System;
using QuadaFen.PlatformServices;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(QuadaFen.Droid.PlatformServices.VersionUpdate))]
namespace QuadaFen.Droid.PlatformServices
{
    class VersionUpdate : IVersionUpdate
    {
        public void VersionUpdated(string appUrl) 
        {
            Launcher.OpenAsync(new Uri(appUrl));
        }
    }
}
