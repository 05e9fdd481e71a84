/*
 * Shows a popup whose web view, on Android for a logged-in user without the "H5Login" preference,
 * loads an H5 page built from the login name so its cookies can be stored. DisplayAsync waits for
 * the PIN popup to close, pushes the popup, then awaits a task that OnDisappearing completes with
 * the static popupResult. Close sets that result to true and the back button sets it to false
 * before removing the popup. The first Navigated event saves cookies and sets the preference; a
 * later navigation removes the popup.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuadaFen.Resources;
using Xamarin.Essentials;
using QuadaFen.Services;
using System.Net.Http;
using QuadaFen.Util;
using Newtonsoft.Json;
using System.Linq;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupH5Refreshing : PopupPage
    {
        /// <summary>
        /// Static, so it is shared by every instance; it must be set before removal because
        /// OnDisappearing reads it. A removal from a later navigation leaves whatever value was
        /// last stored, false by default.
        /// </summary>
        private static bool popupResult;
        public bool init { get; set; }

        private PopupH5Refreshing()
        {
            // Set before the page loads so the first Navigated event is taken as the login load.
            init = true;
            InitializeComponent();
            if (!string.IsNullOrEmpty(QuadaFen.Services.AuthService.I.UserProfile.UserLoginName) && Device.RuntimePlatform == Device.Android && !Xamarin.Essentials.Preferences.ContainsKey("H5Login"))
            {
                var query = Consts.Config.H5LoadingQuery.Replace("{loginName}", QuadaFen.Services.AuthService.I.UserProfile.UserLoginName);
                // The "/#" segment is stripped from the base URL before the query, with the login
                // name filled in, is appended.
                LoadingWebView.Source = new UrlWebViewSource() { Url = Consts.Config.BaseH5Url.Replace("/#", "") + query };
            }


        }

        #region Methods

        public static async Task<bool> DisplayAsync()
        {
            await PopupHolder.Instance.WaitForPINClosed();
            var popup = new PopupH5Refreshing();

            // Pushes only onto an empty popup stack; if another popup is showing, this one is
            // never shown and DisplayAsync returns true at once.
            if (!PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PushAsync(popup);
            }
            else
                return true;
            // Same test as the constructor; when no URL was loaded, true is returned without
            // awaiting the close.
            if (string.IsNullOrEmpty(QuadaFen.Services.AuthService.I.UserProfile.UserLoginName) || Device.RuntimePlatform != Device.Android ||
                Xamarin.Essentials.Preferences.ContainsKey("H5Login"))
                return true;
            else
                return await popup.PopupClosedTask;
        }

        public static async Task Close()
        {
            popupResult = true;
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                // Removes the first popup on the stack, which need not be this one.
                await PopupNavigation.Instance.RemovePageAsync(PopupNavigation.Instance.PopupStack.First());
            }
        }

        private Task<bool> PopupClosedTask => _taskCompletionSource.Task;

        #endregion

        #region Events

        private TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _taskCompletionSource.SetResult(popupResult);
        }

        private static async void BackButton_Clicked(object sender, EventArgs e)
        {
            popupResult = false;
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.RemovePageAsync(PopupNavigation.Instance.PopupStack.First());
                // After the popup is gone, Shell goes back one level.
                await Shell.Current.GoToAsync("..");
            }

        }
        private async void LoadingQueryWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (init)
            {
                init = false;
                Logger.o.Info("LoadingQueryWebView_Navigated");
                // Cookies are stored through the platform service and the web view, and the
                // preference makes later displays skip the load.
                DependencyService.Get<IHybridCookieSaver>().SaveHttpCookies();
                LoadingWebView.SaveCookie();
                Xamarin.Essentials.Preferences.Set("H5Login", true);
            }
            else if (PopupNavigation.Instance.PopupStack.Any())
            {
                Logger.o.Info(PopupNavigation.Instance.PopupStack.Count());
                // Removing this page fires OnDisappearing, which completes the awaited task.
                await PopupNavigation.Instance.RemovePageAsync(this);
                Logger.o.Info("LoadingQueryWebView_Navigated RemovePageAsync");
            }
        }
        #endregion
    }
}
