/*
 * Gives the contact page its localized title and a static helper that opens the device phone
 * dialer for a number.
 */
using QuadaFen.Util;
using QuadaFen.Resources;
using System;
using Xamarin.Essentials;

namespace QuadaFen.ViewModels
{
    public class ContactUsViewModel : BaseViewModel
    {
        public ContactUsViewModel()
        {
            Title = AppResources.ContactUs;
        }

        public static void PlacePhoneCall(string number)
        {
            Logger.o.Info($"ContactUsViewModel.PlacePhoneCall");

            try
            {
                // Only ArgumentNullException is caught, so any other exception from the dialer
                // reaches the caller.
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException)
            {
                // Number was null or white space
            }
        }
    }
}
