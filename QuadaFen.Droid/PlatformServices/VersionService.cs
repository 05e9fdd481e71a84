/*
 * Reports the version of this Android assembly as a dotted string. This is the assembly version,
 * not the Android package version.
 */
using System;
using System.Reflection;
using QuadaFen.PlatformServices;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(QuadaFen.Droid.PlatformServices.VersionService))]
namespace QuadaFen.Droid.PlatformServices
{
    class VersionService : IVersionService
    {
        public string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
