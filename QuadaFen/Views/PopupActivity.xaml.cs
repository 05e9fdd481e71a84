/*
 * Shows a popup page with a progress bar and hands an awaiting caller a bool once the popup leaves
 * the screen. DisplayAsync first waits on PopupHolder, pushes the popup, then gives it to the
 * caller's handler. It then awaits a task that OnDisappearing completes with the value last passed
 * to SetResult.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using System;
using Xamarin.Forms.Xaml;
using System.Linq;
using QuadaFen.Services;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupActivity : PopupPage
    {
        private bool popupResult;

        private Task<bool> PopupClosedTask => _taskCompletionSource.Task;
        private readonly TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();

        private PopupActivity()
        {
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Completes the task DisplayAsync awaits. The value is false unless SetResult ran
            // first.
            _taskCompletionSource.SetResult(popupResult);
        }

        public static async Task<bool> DisplayAsync(Action<PopupActivity> progressHandler)
        {
            await PopupHolder.Instance.WaitForPINClosed();

            var popup = new PopupActivity();
            await PopupNavigation.Instance.PushAsync(popup);
            // The handler runs only after the push finishes, so its UpdateProgress or SetResult
            // calls act on a shown page.
            progressHandler?.Invoke(popup);

            return await popup.PopupClosedTask;
        }

        public void UpdateProgress(double progress)
        {
            popupProgressBar.Progress = progress;
        }

        public async void SetResult(bool result)
        {
            popupResult = result;
            // Removal is skipped when the popup stack is empty.
            if (PopupNavigation.Instance.PopupStack.Count() > 0)
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }
    }
}
