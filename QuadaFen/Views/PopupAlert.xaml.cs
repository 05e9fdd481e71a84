/*
 * Shows a modal popup alert with a title, a message and one or two buttons, and lets callers await
 * its closing. The static Display and DisplayAsync methods first wait for PopupHolder to report
 * the PIN screen closed (Display can skip this). They then push the page and await a task that
 * OnDisappearing completes. The button handlers set popupResult before removing the page, so the
 * task resolves to false for the left button and true for the right.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using QuadaFen.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupAlert : PopupPage
    {
        /// <summary>
        /// Stays false unless the right button is clicked, and is read once the page disappears.
        /// </summary>
        private bool popupResult;

        private Task<bool> PopupClosedTask
        {
            get
            { return _taskCompletionSource.Task; }
        }
        /// <summary>
        /// Completed with popupResult in OnDisappearing, which is what lets the static methods
        /// await the close.
        /// </summary>
        private readonly TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();

        private PopupAlert(string title, string message, string cancel, string accept = null)
        {
            InitializeComponent();

            TitleLabel.Text = title;
            MessageLabel.Text = message;
            ButtonLeft.Text = cancel;
            // With no accept text only the cancel button shows, which is how Display builds its
            // single-button alert.
            if (accept == null)
            {
                ButtonRight.IsVisible = false;
                ButtonSeparator.IsVisible = false;
            }
            else
            { ButtonRight.Text = accept; }
        }


        // Disable Popup close by hardware back-button
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the popup stays open.
            return true;
        }

        //Event triggered after popup is closed
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _taskCompletionSource.SetResult(popupResult);
        }

        private async void ButtonLeft_Clicked(object sender, EventArgs e)
        {
            popupResult = false;

            // Removal is attempted only when some popup is on the stack.
            if (PopupNavigation.Instance.PopupStack.Count() > 0)
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        private async void ButtonRight_Clicked(object sender, EventArgs e)
        {
            popupResult = true;

            if (PopupNavigation.Instance.PopupStack.Count() > 0)
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }


        public static async Task Display(string title, string message, string cancel, bool waitForPin = true)
        {
            if (waitForPin)
            {
                await PopupHolder.Instance.WaitForPINClosed();
            }

            var popup = new PopupAlert(title, message, cancel);

            await PopupNavigation.Instance.PushAsync(popup);
            await popup.PopupClosedTask;
        }

        public static async Task<bool> DisplayAsync(string title, string message, string accept, string cancel)
        {
            await PopupHolder.Instance.WaitForPINClosed();

            var popup = new PopupAlert(title, message, cancel, accept);

            await PopupNavigation.Instance.PushAsync(popup);
            // Resolves to true for the accept button and false for cancel.
            return await popup.PopupClosedTask; ;
        }
    }
}
