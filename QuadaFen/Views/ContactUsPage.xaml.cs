/*
 * Shows a contact page with the Shell tab bar hidden and a new view model as its binding context,
 * and handles two taps: one places a phone call through the view model, the other opens the device
 * mail composer. Both handlers catch every exception and show its message in a popup titled with
 * the page title.
 */
using QuadaFen.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUsPage : ContentPage
    {
        ContactUsViewModel contactUsViewModel;
        public ContactUsPage()
        {
            InitializeComponent();
            Shell.SetTabBarIsVisible(this, false);
            contactUsViewModel = new ContactUsViewModel();
            BindingContext = contactUsViewModel;
        }

        /// <summary>
        /// The handler is async void, so it catches all exceptions itself, because none could reach
        /// a caller.
        /// </summary>
        private async void PhoneGrid_Tapped(object sender, EventArgs e)
        {
            try
            {
                ContactUsViewModel.PlacePhoneCall("4000000000");
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
                await PopupAlert.Display(Title, ex.Message, "Close", true);
            }
            catch (Exception ex)
            {
                // Other error has occurred.
                await PopupAlert.Display(Title, ex.Message, "Close", true);
            }
        }

        async void EmailGrid_Tapped(object sender, EventArgs e)
        {
            try
            {
                    // The message has an empty subject and body, and only the recipient is preset.
                    await Email.ComposeAsync(new EmailMessage("", "", "service@support.example"));           
            }
            catch (FeatureNotSupportedException ex)
            {
                await PopupAlert.Display(Title, ex.Message, "Close", true);
            }
            catch (Exception ex)
            {
                await PopupAlert.Display(Title, ex.Message, "Close", true);
            }
        }
    }
}
