// Part of the stand-in for the Xamarin.Essentials library: the folder that holds what the phone
// would keep in the app's private storage (preferences, secure storage, app data and cache).
using System;
using System.IO;

namespace Xamarin.Essentials
{
    internal static class DataFolder
    {
        /// <summary>
        /// The folder that QUADAFEN_DATA names, else QuadaFen in the user's local application data.
        /// </summary>
        public static string Get()
        {
            var folder = Environment.GetEnvironmentVariable("QUADAFEN_DATA");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuadaFen");
            return folder;
        }
    }
}
