/*
 * Ends the app at once by killing its own process, skipping the normal activity shutdown.
 */
using QuadaFen.PlatformServices;
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(QuadaFen.Droid.PlatformServices.ImpDroidCloseAppService))]
namespace QuadaFen.Droid.PlatformServices
{
    public class ImpDroidCloseAppService : ICloseAppService
    {
        public void CloseApp()
        {
			Process.KillProcess(Process.MyPid());
        }
    }
}
