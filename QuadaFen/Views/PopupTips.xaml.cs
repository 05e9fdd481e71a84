/*
 * Shows a confirmation popup and lets callers await the user's choice as a bool. DisplayAsync
 * waits on PopupHolder, then pushes a new page. A button handler records the choice and removes
 * the page, and OnDisappearing then completes the awaited task with that choice.
 */
using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupTips : PopupPage
    {
        
        private bool popupResult;
        private TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();
        private Task<bool> PopupClosedTask
        {
            get { return _taskCompletionSource.Task; }
        }

        private PopupTips(string message, string cancel, string confirm)
        {
            InitializeComponent();
            MessageLabel.Text = message;

            // Null or empty text leaves the button's text from the XAML unchanged; the same holds
            // for confirm.
            if (!string.IsNullOrEmpty(cancel))
            {
                CancelButton.Text = cancel;
            }

            if (!string.IsNullOrEmpty(confirm))
            {
                ConfirmButton.Text = confirm;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs on any removal, so dismissal without pressing a button returns false.
            _taskCompletionSource.SetResult(popupResult);
        }

        private async void ButtonCancel_Clicked(object sender, System.EventArgs e)
        {
            popupResult = false;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
        }

        private async void ButtonOK_Clicked(object sender, System.EventArgs e)
        {
            popupResult = true;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
        }


        public static async Task<bool> DisplayAsync(string message, string cancel, string confirm)
        {
            // Awaited before the page is created, so this popup is not shown until that call
            // finishes.
            await Services.PopupHolder.Instance.WaitForPINClosed();
            PopupTips popup = new PopupTips(message, cancel, confirm);
            popup.popupResult = false;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
            // Resumes only after OnDisappearing sets the result.
            return await popup.PopupClosedTask;

        }
    }
}
