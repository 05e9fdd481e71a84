// Stands in for Xamarin.Essentials.FileSystem of the Xamarin.Essentials library: the app's private
// folders, "files" and "cache" in the data folder (QUADAFEN_DATA), made when first asked for.
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Folder("files");

        public static string CacheDirectory => Folder("cache");

        static string Folder(string name)
        {
            var folder = Path.Combine(DataFolder.Get(), name);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
