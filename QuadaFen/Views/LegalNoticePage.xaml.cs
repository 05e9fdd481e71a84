/*
 * Shows a local legal notice in a web view and keeps its background in step with the app theme by
 * calling the page's changeBackground script after each navigation and on each ThemeChanged
 * message. While the page is visible, it registers itself as the shell's page-closing handler, so
 * a close request first steps back inside the web view when the loaded page is not the root one.
 * Whether the current page is the root is read from the script global _webviewRoot, which also
 * decides whether the back gesture is allowed.
 */
using System;
using QuadaFen.Consts;
using QuadaFen.Controls;
using QuadaFen.Services;
using QuadaFen.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LegalNoticePage : ContentPageNoBack
    {
        public LegalNoticePage(string noticeName, string title)
        {
            Logger.o.Info("LegalWebView()");
            InitializeComponent();
            LegalWebView.Source = Config.LocalUrl + noticeName;
            Title = title;
            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (_) => {
                // The display mode is passed to the script as its integer value.
                var currentDisplayMode = (int)ThemeService.I.CurrentDisplayMode;
                try
                {
                    LegalWebView.EvaluateJavaScriptAsync($"changeBackground({currentDisplayMode})");
                }
                catch (Exception e)
                {
                    Logger.o.Info("LegalWebView() ThemeChanged");
                    Logger.o.Info(e);
                }

            });

            Shell.SetTabBarIsVisible(this, false);
        }

        protected override void OnAppearing()
        {
            AppShell.PageClosing = OnPageClosing;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Clearing the handler stops a hidden page from handling close requests, and the
            // gesture flag is reset until the next page load recomputes it.
            AppShell.PageClosing = null;
            IsBackGestureAllowed = false;
            base.OnDisappearing();
        }

        private async void OnPageClosing(System.Threading.Tasks.TaskCompletionSource<bool> shouldCancelWaiter)
        {
            Logger.o.Info("LegalWebView OnPageClosing");
            var result = false;

            if (await CanGoBack())
            {
                LegalWebView.GoBack();
                result = true;
            }

            // True is reported only after navigating back inside the web view.
            shouldCancelWaiter.SetResult(result);
        }

        private async void LegalWebView_LoadingPage(object sender, WebViewSaveCookie.WebViewLoadingEventArgs e)
        {
            IsBackGestureAllowed = await CanGoBack();
        }

        private async System.Threading.Tasks.Task<bool> CanGoBack()
        {
            try
            {
                // The page counts as non-root when _webviewRoot is undefined, and any script
                // failure yields false, treating it as the root.
                return (await LegalWebView.EvaluateJavaScriptAsync("(typeof _webviewRoot == 'undefined')")) == "true";
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void LegalWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Logger.o.Info("LegalWebView_Navigated");
            var currentDisplayMode = (int)ThemeService.I.CurrentDisplayMode;
            try
            {
                LegalWebView.EvaluateJavaScriptAsync($"changeBackground({currentDisplayMode})");
            }
            catch (Exception ex)
            {
                Logger.o.Info("LegalWebView() LegalWebView_Navigated");
                Logger.o.Info(ex);
            }
        }
    }
}
