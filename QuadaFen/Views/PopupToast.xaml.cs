using Rg.Plugins.Popup.Pages;
using QuadaFen.Resources;
using QuadaFen.Services;

using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopupToast : PopupPage
    {
        /// <summary>
        /// Gets or sets toast details
        /// </summary>
        private string toastDetails;

        /// <summary>
        /// Gets or sets a value indicating whether indicates if the Pop-up is visible.
        /// </summary>
        private bool isPopupVisible;

        /// <summary>
        /// Prevents a default instance of the <see cref="PopupToast"/> class from being created.
        /// </summary>
        /// <param name="message">Message.</param>
        private PopupToast(string message, string details)
        {
            this.InitializeComponent();

            // Set after InitializeComponent because MessageLabel exists only once the XAML has
            // been loaded.
            this.MessageLabel.Text = message;

            this.toastDetails = details;

            // Starts false so the timer and both tap handlers remove the page only after
            // OnAppearing has marked it visible; whichever of them runs first clears the flag, so
            // the page is removed once.
            this.isPopupVisible = false;
        }

        /// <summary>
        ///  Executes when Pop-Up appears
        /// </summary>
        protected override void OnAppearing()
        {
            // execute base OnAppearing
            base.OnAppearing();

            // set indication popup is visible
            this.isPopupVisible = true;

            // run asynchronous operation after 2 seconds
            Device.StartTimer(new TimeSpan(0, 0, 2), () =>
            {
                // Begins an invoke sequence which will execute with the main UI thread, if applicable
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // see if the PopUp is visible
                    if (this.isPopupVisible == true)
                    {
                        // set popup visibility flag to false
                        this.isPopupVisible = false;

                        // remove page from PopUp library
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this, true);
                    }
                });

                // return false to not resume timer
                return false;
            });
        }

        /// <summary>
        /// Executes when Pop-up is dis-appearing
        /// </summary>
        protected override void OnDisappearing()
        {
            // set indication popup is no longer visible
            this.isPopupVisible = false;

            // execute base OnDisappearing
            base.OnDisappearing();
        }

        /// <summary>
        /// Background tapped event
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">e parameters</param>
        public async void Background_Tapped(object sender, EventArgs e)
        {
            // see if the PopUp is visible
            if (this.isPopupVisible == true)
            {
                // set popup visibility flag to false
                this.isPopupVisible = false;

                // remove page from PopUp library
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        /// <summary>
        /// Toast tapped event
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">e parameters</param>
        private async void Toast_Tapped(object sender, EventArgs e)
        {
            // see if the PopUp is visible
            if (this.isPopupVisible == true)
            {
                // set popup visibility flag to false
                this.isPopupVisible = false;

                // remove page from PopUp library
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this, true);

                // Runs only after the toast has been removed, so the details alert never sits on
                // top of the toast; when details are null or empty, tapping the toast only closes
                // it.
                if (!string.IsNullOrEmpty(this.toastDetails))
                {
                    // Awaited inside the tap handler, so this handler finishes only once the alert
                    // call completes; the flag is already false, so further taps on this toast do
                    // nothing.
                    await PopupAlert.Display(AppResources.Warning, this.toastDetails, AppResources.Cancel, true);
                }
            }
        }

        /// <summary>
        /// Display pop up control
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="details">Details</param>
        /// <returns>The awaitable task</returns>
        public static async Task Display(string message, string details = null)
        {
            //Check to see if PIN Popup is visible. If yes, wait for it to close.
            await PopupHolder.Instance.WaitForPINClosed();
            // A new page is built for every call, each with its own flag and its own two-second
            // timer, so toasts shown in quick succession stack rather than replace one another.
            PopupToast popup = new PopupToast(message, details);
            // Pushing raises OnAppearing, which sets the visibility flag and starts the auto-close
            // timer; until then taps are ignored because the flag starts false.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
        }
    }
}
