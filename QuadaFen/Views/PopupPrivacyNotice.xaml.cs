/*
 * Shows a consent popup whose title and sharing text appear in Chinese or English depending on the
 * UI culture, and reports the user's choice as a Task<bool>. DisplayAsync pushes a new instance
 * and awaits a TaskCompletionSource that OnDisappearing completes with popupResult. Agree sets the
 * result true and removes the popup. Either hyperlink sets it false, removes the popup and opens a
 * text page. Reject asks a platform service to close the app. Hardware back presses are consumed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using QuadaFen.Resources;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupPrivacyNotice : PopupPage
    {
        Task<bool> PopupClosedTask => _taskCompletionSource.Task;

        readonly TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();

        /// <summary>
        /// Stays false unless Agree is tapped, so a removal by CloseAsync reports false.
        /// </summary>
        private bool popupResult;

        private PopupPrivacyNotice()
        {
            InitializeComponent();

            // Only the exact name "zh-CN" selects Chinese; "zh-TW" or "en-US" fall to the English
            // labels.
            if (System.Globalization.CultureInfo.CurrentUICulture.Name.Equals("zh-CN"))
            {
                TitleCNLabel.IsVisible = true;
                TitleENLabel.IsVisible = false;

                ShareThirdPartyCNLabel.IsVisible = true;
                ShareThirdPartyENLabel.IsVisible = false;

                ShareOverseasCNLabel.IsVisible = true;
                ShareOverseasENLabel.IsVisible = false;
            }
            else
            {
                TitleCNLabel.IsVisible = false;
                TitleENLabel.IsVisible = true;

                ShareThirdPartyCNLabel.IsVisible = false;
                ShareThirdPartyENLabel.IsVisible = true;

                ShareOverseasCNLabel.IsVisible = false;
                ShareOverseasENLabel.IsVisible = true;
            }

        }

        protected override bool OnBackButtonPressed()
            => true;

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Completes the task DisplayAsync awaits with whichever value the last handler set.
            _taskCompletionSource.SetResult(popupResult);
        }

        private async void TermsOfUseHyperlink_Tapped(object sender, EventArgs e)
        {
            popupResult = false;
            // Skips removal when no popup is on the stack.
            if (PopupNavigation.Instance.PopupStack.Count() > 0)
            {
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            }
            await Shell.Current.Navigation.PushAsync(new TermsOfUsePage(AppResources.TermsOfUseContent, AppResources.TermsOfUse));
        }

        private async void PrivacyNoticeHyperlink_Tapped(object sender, EventArgs e)
        {
            popupResult = false;
            if (PopupNavigation.Instance.PopupStack.Count() > 0)
            {
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            }
            await Shell.Current.Navigation.PushAsync(new LegalNoticePage(AppResources.PrivacyNoticeContent, AppResources.PrivacyNotice));
        }

        /// <summary>
        /// If no ICloseAppService is registered, nothing happens and the popup stays open.
        /// </summary>
        private void RejectButton_Clicked(object sender, EventArgs e)
        {
            (DependencyService.Get<PlatformServices.ICloseAppService>())?.CloseApp();
        }

        private async void AgreeButton_Clicked(object sender, EventArgs e)
        {
            popupResult = true;
            if (PopupNavigation.Instance.PopupStack.Count() > 0)
            {
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }
        public static async Task<bool> DisplayAsync()
        {
            // The notice is pushed only after WaitForPINClosed completes.
            await Services.PopupHolder.Instance.WaitForPINClosed();

            var popup = new PopupPrivacyNotice();
            await PopupNavigation.Instance.PushAsync(popup, true);
            // Resolves when the page disappears, not when a button is tapped.
            return await popup.PopupClosedTask;
        }

        public static async Task CloseAsync()
        {
            if (PopupNavigation.Instance.PopupStack.OfType<PopupPrivacyNotice>().Any())
            {
                // Only the notice is removed; another popup (an alert the next page raised) stays.
                await PopupNavigation.Instance.RemovePageAsync(PopupNavigation.Instance.PopupStack.OfType<PopupPrivacyNotice>().First(), true);
            }
        }
    }
}
