// Part of the stand-in for the Xamarin.Essentials library: the phone's actions (dialler, e-mail,
// launcher, share sheet, settings, haptics, vibration) are not there on this machine, so each one
// writes one line to standard output naming the action and its arguments.
using System;

namespace Xamarin.Essentials
{
    internal static class PhoneLog
    {
        public static void Write(string action)
        {
            Console.WriteLine("[phone] " + action);
        }
    }
}
