// Stands in for Xamarin.Essentials.PhoneDialer of the Xamarin.Essentials library: opens the dialler
// with a number (here: one line on standard output).
using System;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        /// <summary>As on the phone, a null or blank number throws ArgumentNullException.</summary>
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            PhoneLog.Write("PhoneDialer.Open " + number);
        }
    }
}
