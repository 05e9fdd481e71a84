/*
 * Shows a web page listing periodic maintenance parts inside a WebView and keeps the native page
 * in step with it. On first appearance it shows a refreshing popup and loads the list URL, and the
 * first Navigated event closes the popup and clears Init. Shell back requests go through
 * OnPageClosing, which asks CanGoBack whether the web page is past its list view and, if so, steps
 * back inside the WebView instead of closing. The Navigated handler and the CurrentPage callback
 * both set the title, and they redirect to the list or to a login URL built from the user's login
 * name.
 */
using System;
using System.Threading.Tasks;
using QuadaFen.Consts;
using QuadaFen.Controls;
using static QuadaFen.Controls.WebViewSaveCookie;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PeriodMaintenancePartsQueryPage : ContentPageNoBack
    {
        public int CurrentPageLevel { get; set; }
        /// <summary>
        /// True until the first Navigated event, so OnAppearing loads the list URL only on the
        /// first appearance and not after returning from a pushed page.
        /// </summary>
        public bool Init { get; set; }

        public PeriodMaintenancePartsQueryPage()
        {
            Logger.o.Info("PeriodMaintenancePartsQueryWebView()");
            Init = true;

            InitializeComponent();

            // Strings reported through the web view's registered action are routed to CurrentPage.
            PeriodMaintenancePartsQueryWebView.RegisterAction(data => CurrentPage(data));

           Title = AppResources.PeriodMaintenancePartsQueryShort;

            // On a theme change, the current URL is rebuilt through Utility.GetNewUrl and
            // reloaded.
            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) =>
            {
                var url = ((UrlWebViewSource)PeriodMaintenancePartsQueryWebView.Source).Url;
                PeriodMaintenancePartsQueryWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrl(url) };
                PeriodMaintenancePartsQueryWebView.Reload();
            });

            Shell.SetTabBarIsVisible(this, false);
        }

        protected override async void OnAppearing()
        {
            // The hook is set only while this page is visible and is cleared in OnDisappearing, so
            // other pages' back requests are not sent here.
            AppShell.PageClosing = OnPageClosing;

            base.OnAppearing();

            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;

            if (Init)
            {
                await PopupH5Refreshing.DisplayAsync();
                PeriodMaintenancePartsQueryWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrl(Config.BaseH5Url + $"/period/parts/list") };

                // Android shows the WebView at once, while iOS waits until a non-login navigation
                // sets IsVisible in the Navigated handler.
                if (Device.RuntimePlatform == "Android")
                {
                    PeriodMaintenancePartsQueryWebView.IsVisible = true;
                }
            }
        }

        protected override void OnDisappearing()
        {
            AppShell.PageClosing = null;
            // The back gesture is turned off on leaving and is worked out again by the LoadingPage
            // handler.
            IsBackGestureAllowed = false;

            base.OnDisappearing();
        }

        /// <summary>
        /// The shell waits on this source: true cancels its back navigation because the WebView
        /// went back itself, and false lets the page close. SetResult is always reached because
        /// CanGoBack catches its own exceptions.
        /// </summary>
        private async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            Logger.o.Info("PeriodMaintenancePartsQueryWebView OnPageClosing");

            var cancelBack = false;

            if (await CanGoBack())
            {
                PeriodMaintenancePartsQueryWebView.GoBack();
                cancelBack = true;
            }

            shouldCancelWaiter.SetResult(cancelBack);
        }

        private async void PeriodMaintenancePartsQueryWebView_LoadingPage(object sender, WebViewLoadingEventArgs e)
        {
            // Swipe-back stays allowed only while CanGoBack reports a page past the list view.
            IsBackGestureAllowed = await CanGoBack();
        }

        private async Task<bool> CanGoBack()
        {
            try
            {
                var source = (UrlWebViewSource)PeriodMaintenancePartsQueryWebView.Source;
                var url = source.Url;
                if (Device.RuntimePlatform == "iOS")
                {
                    if (Utility.IsAppDarkTheme())
                    {
                        PeriodMaintenancePartsQueryWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                    }
                    else
                    {
                        PeriodMaintenancePartsQueryWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                    }
                }
                // The page's currentPage() result is compared as a string, and "list" marks the
                // top-level view.
                var currentPage = await PeriodMaintenancePartsQueryWebView.EvaluateJavaScriptAsync("currentPage()");

                if (currentPage == "list")
                {
                    Title = AppResources.PeriodMaintenancePartsQueryShort;
                }

                // True only if both the source URL and the current page are non-empty, the page is
                // not "list", and the URL is not the bare base root. For example, "list" gives
                // false, and any other page name on the list URL gives true.
                return (!String.IsNullOrEmpty(url) && !String.IsNullOrEmpty(currentPage) && currentPage != "list" && url != Config.BaseH5Url + "/");
            }
            catch (Exception ex)
            {
                Logger.o.Error(ex.StackTrace);
                // Any failure, such as a Source that is not a UrlWebViewSource, counts as unable
                // to go back.
                return false;
            }
        }

        private async void PeriodMaintenancePartsQueryWebView_Navigated(
            object sender,
            WebNavigatedEventArgs e)
        {
            Logger.o.Info("PeriodMaintenancePartsQueryWebView_Navigated");

            if (Init)
            {
                await PopupH5Refreshing.Close();
                Init = false;
            }

            if (!String.IsNullOrEmpty(e.Url))
            {
                // Navigations to the bare base root are ignored.
                if (e.Url != Config.BaseH5Url + "/")
                {
                    // After a login URL, cookies are saved through both the platform service and
                    // the control, then after a two-second delay the list page is loaded again.
                    if (Utility.IsLogin(e.Url))
                    {
                        DependencyService.Get<IHybridCookieSaver>().SaveHttpCookies();

                        PeriodMaintenancePartsQueryWebView.SaveCookie();

                        await Task.Delay(2000);

                        PeriodMaintenancePartsQueryWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrl(Config.BaseH5Url + $"/period/parts/list") };
                    }
                    else
                    {
                        try
                        {
                            if (Utility.IsAppDarkTheme())
                            {
                                PeriodMaintenancePartsQueryWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                            }
                            else
                            {
                                PeriodMaintenancePartsQueryWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.o.Error(ex.StackTrace);
                        }

                        // The title follows the URL: detail for parts/info, and the list title
                        // otherwise.
                        if (e.Url.Contains("period/parts/info"))
                        {
                            Title = AppResources.PartsDetail;
                        }
                        else
                        {
                            Title = AppResources.PeriodMaintenancePartsQueryShort;
                        }

                        if (Device.RuntimePlatform == "iOS")
                        {
                            PeriodMaintenancePartsQueryWebView.IsVisible = true;
                        }
                    }
                }
            }
            else
            {
                // An empty URL hides the WebView.
                PeriodMaintenancePartsQueryWebView.IsVisible = false;
            }
        }

        private void CurrentPage(string currentPage)
        {
            if (currentPage == "login")
            {
                // Without a login name there is nothing to substitute, so nothing is loaded.
                if (string.IsNullOrEmpty(AuthService.I.UserProfile.UserLoginName)) return;

                // The login name fills the {loginName} placeholder, and "/#" is stripped from the
                // base URL before the query is appended, so a base of "X/#" becomes "X" plus the
                // query.
                var loginfo = Config.H5LoadingQuery.Replace("{loginName}", AuthService.I.UserProfile.UserLoginName);
                if (Device.RuntimePlatform == "Android")
                {
                    // On Android the Source is set through the main-thread dispatcher, while other
                    // platforms set it directly.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PeriodMaintenancePartsQueryWebView.Source = new UrlWebViewSource { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };
                    });
                }
                else
                {
                    PeriodMaintenancePartsQueryWebView.Source = new UrlWebViewSource { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };
                }
            }
            else if (currentPage == "list")
            {
                Title = AppResources.PeriodMaintenancePartsQueryShort;
            }
            else
            {
                // Any other value, including null, is treated as the detail view.
                Title = AppResources.PartsDetail;
            }
        }
    }
}
