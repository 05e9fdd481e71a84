/*
 * Shows a modal text-entry popup and lets the caller await the text that was entered. DisplayAsync
 * first waits on PopupHolder, then pushes a new page and awaits a task that the page completes
 * when it disappears. OK stores the editor text, Cancel stores null, and both remove the page.
 */
using QuadaFen.Resources;
using QuadaFen.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupPrompt : PopupPage
    {
        private string popupResult;

        private Task<string> PopupClosedTask => _taskCompletionSource.Task;
        /// <summary>
        /// Each popup instance gets its own source, which is completed in OnDisappearing.
        /// </summary>
        private TaskCompletionSource<string> _taskCompletionSource = new TaskCompletionSource<string>();

        private PopupPrompt(string title, string message, string confirm)
        {
            InitializeComponent();

            TitleLabel.Text = title;
            TextEditor.Placeholder = message;
            TextEditor.Text = string.Empty;

            // A null or empty confirm leaves the button text set in XAML.
            if (!string.IsNullOrEmpty(confirm))
            {
                ConfirmButton.Text = confirm;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Any removal completes the task with the current popupResult, which is null unless OK
            // ran first.
            _taskCompletionSource.SetResult(popupResult);
        }

        async void ButtonCancel_Clicked(object sender, System.EventArgs e)
        {
            popupResult = null;
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        async void ButtonOK_Clicked(object sender, System.EventArgs e)
        {
            popupResult = TextEditor.Text;
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        public static async Task<string> DisplayAsync(string title, string message, string confirm = null)
        {
            // The page is created and pushed only after this wait finishes.
            await PopupHolder.Instance.WaitForPINClosed();

            var popup = new PopupPrompt(title, message, confirm);
            popup.popupResult = null;
            await PopupNavigation.Instance.PushAsync(popup, true);

            // This resolves once OnDisappearing has set the result.
            return await popup.PopupClosedTask;
        }
    }
}
