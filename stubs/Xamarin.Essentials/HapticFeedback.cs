// Stands in for Xamarin.Essentials.HapticFeedback and HapticFeedbackType of the Xamarin.Essentials
// library: a short haptic tap (here: one line on standard output).
namespace Xamarin.Essentials
{
    public static class HapticFeedback
    {
        public static void Perform(HapticFeedbackType type = HapticFeedbackType.Click)
        {
            PhoneLog.Write("HapticFeedback.Perform " + type);
        }
    }

    public enum HapticFeedbackType
    {
        Click
    }
}
