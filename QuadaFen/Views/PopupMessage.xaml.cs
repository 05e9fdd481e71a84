/*
 * Shows a modal message popup with one confirm button and lets the caller await whether that
 * button was tapped. DisplayAsync pushes a new popup and then awaits a task that OnDisappearing
 * completes with popupResult.
 */
using System;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuadaFen.Services;
using QuadaFen.Resources;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupMessage : PopupPage
    {
        /// <summary>
        /// Stays false unless ButtonOK_Clicked sets it, so any other way of closing the popup
        /// yields false.
        /// </summary>
        private bool popupResult;
        TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();
        private Task<bool> PopupClosedTask => _taskCompletionSource.Task;

        private PopupMessage(string message, string confirm)
        {
            InitializeComponent();

            MessageLabel.Text = message;
            // A null or empty confirm keeps the button text set in the XAML.
            if (!string.IsNullOrEmpty(confirm))
            {
                ConfirmButton.Text = confirm;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _taskCompletionSource.SetResult(popupResult);
        }

        private async void ButtonOK_Clicked(object sender, EventArgs e)
        {
            popupResult = true;
            // Removing the page raises OnDisappearing, which then reports true.
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        public static async Task<bool> DisplayAsync(string message, string confirm = "")
        {
            // The popup is pushed only after PopupHolder's wait completes.
            await PopupHolder.Instance.WaitForPINClosed();

            var popup = new PopupMessage(message, confirm);
            popup.popupResult = false;

            await PopupNavigation.Instance.PushAsync(popup, true);

            return await popup.PopupClosedTask;
        }
    }
}
