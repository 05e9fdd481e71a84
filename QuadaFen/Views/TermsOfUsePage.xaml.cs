/*
 * Shows a local web document in a WebView with a title chosen by the caller, and keeps the
 * document's background in step with the app's display mode by calling the page's changeBackground
 * script. While the page is visible, it registers a closing hook with AppShell. When the loaded
 * document reports no _webviewRoot, the hook navigates back inside the web view and cancels the
 * close.
 */
using System.Net.Mime;
using System.Threading.Tasks;
using QuadaFen.Consts;
using QuadaFen.Controls;
using QuadaFen.Services;
using QuadaFen.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsOfUsePage : ContentPageNoBack
    {
        public TermsOfUsePage(string noticeName, string title)
        {
            Logger.o.Info("TermsOfUseWebView()");
            InitializeComponent();
            // The source is Config.LocalUrl with noticeName appended as is, so noticeName must
            // carry any path or extension it needs.
            TermsOfUseWebView.Source = Config.LocalUrl + noticeName;
            Title = title;

            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) =>
            {
                int i = (int)ThemeService.I.CurrentDisplayMode;
                try
                {
                    // Passes the display mode as an integer; for example, mode 1 runs
                    // changeBackground(1) in the loaded document.
                    TermsOfUseWebView.EvaluateJavaScriptAsync($"changeBackground({i})");
                }
                catch (System.Exception e)
                {
                    Logger.o.Info("TermsOfUsePage() ThemeChanged");
                    Logger.o.Info(e);
                }
            });

            Shell.SetTabBarIsVisible(this, false);
        }

        protected override void OnAppearing()
        {
            // Installed when the page appears and cleared when it disappears, so only the visible
            // page answers closing requests.
            AppShell.PageClosing = OnPageClosing;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            AppShell.PageClosing = null;
            IsBackGestureAllowed = false;
            base.OnDisappearing();
        }

        private async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            Logger.o.Info("TermsOfUseWebView OnPageClosing");
            var cancel = false;
            // Cancel is true only after navigating back inside the web view; otherwise the shell
            // is allowed to close the page.
            if (await CanGoBack())
            {
                TermsOfUseWebView.GoBack();
                cancel = true;
            }

            shouldCancelWaiter.SetResult(cancel);
        }

        private async void TermsOfUseWebView_LoadingPage(object sender, WebViewSaveCookie.WebViewLoadingEventArgs e)
        {
            // The back gesture is allowed only when CanGoBack reports true for the document being
            // loaded.
            IsBackGestureAllowed = await CanGoBack();
        }

        private async Task<bool> CanGoBack()
        {
            try
            {
                string result = await TermsOfUseWebView.EvaluateJavaScriptAsync("(typeof _webviewRoot == 'undefined')");
                // The script result arrives as a string, so only the exact text "true" counts; any
                // error yields false.
                return result == "true";
            }
            catch (System.Exception e)
            {
                Logger.o.Error(e.StackTrace);
                return false;
            }
        }

        private void TermsOfUseWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Logger.o.Info("TermsOfUseWebView_Navigated");
            int i = (int)ThemeService.I.CurrentDisplayMode;
            try
            {
                // Reapplies the background after every navigation, so each newly loaded document
                // gets the current mode.
                TermsOfUseWebView.EvaluateJavaScriptAsync($"changeBackground({i})");
            }
            catch (System.Exception ex)
            {
                Logger.o.Info("TermsOfUsePage() TermsOfUseWebView_Navigated");
                Logger.o.Info(ex);
            }
        }
    }
}
