using System;
using QuadaFen.PlatformServices;
using Xamarin.Essentials;

namespace QuadaFen.Droid.PlatformServices
{
    class VersionUpdate : IVersionUpdate
    {
        public void VersionUpdated(string appUrl) 
        {
            // appUrl must be an absolute URI, or the Uri constructor throws.
            Launcher.OpenAsync(new Uri(appUrl));
        }
    }
}
