// Stands in for Xamarin.Essentials.Vibration of the Xamarin.Essentials library: vibrates the phone
// (here: one line on standard output).
namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static void Vibrate()
        {
            PhoneLog.Write("Vibration.Vibrate");
        }
    }
}
