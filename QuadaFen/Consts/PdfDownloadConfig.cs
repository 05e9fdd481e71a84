/*
 * Sets up download folders for PDFs once, on first use. Basepath points to the cache folder on
 * every platform, while SpecialFolder uses the app data folder on Android and the cache folder on
 * iOS.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuadaFen.Consts
{
    public static class PdfDownloadConfig
    {
        public static string BasepathAndroid;
        public static string BasepathIOS;
        public static string SpecialFolderAndroid;

        public static string Basepath;
        public static string SpecialFolder;

        public const string EBook = "E-Book";
        public const string ServiceManual = "Service Maunual";
        public const string PdfExt = ".pdf";

        static PdfDownloadConfig()
        {
            BasepathAndroid = FileSystem.CacheDirectory + "/";
            BasepathIOS = FileSystem.CacheDirectory + "/";
            SpecialFolderAndroid = FileSystem.AppDataDirectory + "/";

            // Any platform other than iOS gets the Android paths.
            Basepath = Device.RuntimePlatform == "iOS" ? BasepathIOS : BasepathAndroid;
            SpecialFolder = Device.RuntimePlatform == "iOS" ? BasepathIOS : SpecialFolderAndroid;
        }
    }
}
