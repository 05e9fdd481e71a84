// Stands in for Xamarin.Essentials.AppInfo of the Xamarin.Essentials library: opens the app's page in
// the phone's settings (here: one line on standard output).
namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static void ShowSettingsUI()
        {
            PhoneLog.Write("AppInfo.ShowSettingsUI");
        }
    }
}
