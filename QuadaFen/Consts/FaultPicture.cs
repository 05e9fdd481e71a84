/*
 * Builds slash-terminated paths under the app data folder once, on first use, and sets Basepath by
 * checking whether the runtime platform is iOS.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuadaFen.Consts
{
    public static class FaultPicture
    {
        public static string BasepathAndroid;
        public static string BasepathIOS;

        public static string Basepath;

        static FaultPicture()
        {
            BasepathAndroid = FileSystem.AppDataDirectory + "/";
            BasepathIOS = FileSystem.AppDataDirectory + "/";

            Basepath = Device.RuntimePlatform == "iOS" ? BasepathIOS : BasepathAndroid;
        }
    }
}
