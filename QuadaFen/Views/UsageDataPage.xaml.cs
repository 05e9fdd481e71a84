/*
 * Shows one piece of equipment's usage charts in a web view, identified by the serial number
 * passed to the constructor. On first appearance it opens a refreshing popup and loads the charts
 * address. The first Navigated event closes that popup and clears Init, so later appearances do
 * not reload. When a navigation lands on a login address, cookies are saved and the charts address
 * is loaded again after a delay; any other address gets the app theme pushed into the page. While
 * the page is visible, OnPageClosing is installed as the shell's closing hook.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using QuadaFen.Consts;
using QuadaFen.Controls;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using static QuadaFen.Controls.WebViewSaveCookie;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsageDataPage : ContentPageNoBack
    {
        /// <summary>
        /// Created in the constructor and also used as the binding context; its SerialNumber builds
        /// every charts address.
        /// </summary>
        private EquipmentDetailViewModel _viewModel;
        private ToolbarItem Download { get; set; }

        /// <summary>
        /// Reset on each appearance to the current depth of the shell navigation stack.
        /// </summary>
        public int CurrentPageLevel { get; set; }
        /// <summary>
        /// True until the first Navigated event; it gates the initial popup and charts load in
        /// OnAppearing and the popup close in Navigated.
        /// </summary>
        public bool Init { get; set; }
        public bool InProgress { get; set; }
        

        public UsageDataPage(string serialNumber)
        {
            Logger.o.Info("UsageDataWebView()");
            Init = true;
            InitializeComponent();
            ToolbarItems.Clear();
            // The web content reports its current page name through this action, and CurrentPage
            // reacts only to "login".
            UsageDataWebView.RegisterAction(data => { CurrentPage(data); });

            BindingContext = _viewModel = new EquipmentDetailViewModel(serialNumber);


            // On a theme change, the current address is rebuilt through Utility.GetNewUrl and
            // reloaded, so the web content picks up the new theme.
            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", sender =>
            {
                var url = ((UrlWebViewSource)UsageDataWebView.Source).Url;
                UsageDataWebView.Source = new UrlWebViewSource
                {
                    Url = Utility.GetNewUrl(url)
                };
                UsageDataWebView.Reload();
            });

            Shell.SetTabBarIsVisible(this, false);
        }

        protected override async void OnAppearing()
        {
            // Shell close requests are routed here only while the page is showing; OnDisappearing
            // clears the hook again.
            AppShell.PageClosing = OnPageClosing;
            base.OnAppearing();
            this.CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
           
            if (Init)
            {
                await PopupH5Refreshing.DisplayAsync();
                // With serial number "AB12" this becomes "?serialNumber=AB12", appended to
                // BaseH5Url + "charts".
                var queryUrl = "?serialNumber={serialNumber}";
                queryUrl = queryUrl.Replace("{serialNumber}", _viewModel.SerialNumber);
                UsageDataWebView.Source = new UrlWebViewSource
                {
                    Url = Utility.GetNewUrl(Config.BaseH5Url + "charts" + queryUrl)
                };
                Logger.o.Info("LoadingWebView_Navigated" + Utility.GetNewUrl(Config.BaseH5Url + "charts" + queryUrl));

                // On Android the view is shown as soon as the source is set, while on iOS it is
                // shown only after a non-login navigation completes.
                if (Device.RuntimePlatform == Device.Android)
                {
                    UsageDataWebView.IsVisible = true;
                }
            }

        }

        protected override void OnDisappearing()
        {
            AppShell.PageClosing = null;
            IsBackGestureAllowed = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Completes the shell's waiter with true when the web view went back a page instead of the
        /// page closing, and with false otherwise.
        /// </summary>
        async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            Logger.o.Info("UsageDataWebView OnPageClosing");
            var result = false;
            if (await CanGoBack())
            {
                UsageDataWebView.GoBack();
                result = true;
            }

            // The waiter must always be completed, or a caller awaiting its Task would not resume.
            shouldCancelWaiter.SetResult(result);
        }

        private async void UsageDataWebView_LoadingPage(object sender, WebViewLoadingEventArgs e)
        {
            IsBackGestureAllowed = await CanGoBack();
        }

        async Task<bool> CanGoBack()
        {
            return false;
        }

        private async void UsageDataWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Logger.o.Info("UsageDataWebView_Navigated");
            // The first navigation ends the refreshing popup opened in OnAppearing.
            if (Init)
            {
                await PopupH5Refreshing.Close();
                Init = false;
            }


            if (!string.IsNullOrEmpty(e.Url))
            {
                // Navigation to the bare root address is ignored, neither reloading the view nor
                // changing its theme or visibility.
                if (e.Url != Config.BaseH5Url + "/")
                {
                    if (Utility.IsLogin(e.Url))
                    {
                        // Cookies are saved in both the platform cookie store and the web view
                        // before the charts address is loaded again.
                        DependencyService.Get<IHybridCookieSaver>().SaveHttpCookies();
                        UsageDataWebView.SaveCookie();

                        // This waits two seconds, without blocking the calling thread, before the
                        // charts URL is set.
                        await Task.Delay(2000);

                        var queryUrl = "?serialNumber={serialNumber}";
                        queryUrl = queryUrl.Replace("{serialNumber}", _viewModel.SerialNumber);
                        UsageDataWebView.Source = new UrlWebViewSource
                        {
                            Url = Utility.GetNewUrl(Config.BaseH5Url + "charts" + queryUrl)
                        };
                    }
                    else
                    {
                        try
                        {
                            // The theme is passed to the page's jsChangeAppTheme function; the
                            // call is not awaited, and exceptions thrown while starting it are
                            // logged by stack trace.
                            if (Utility.IsAppDarkTheme())
                            {
                                UsageDataWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                            }
                            else
                            {
                                UsageDataWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                            }
                        }
                        catch (Exception exception)
                        {
                            Logger.o.Error(exception.StackTrace);
                        }

                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            UsageDataWebView.IsVisible = true;
                        }
                    }
                }
            }
            else
            {
                // An empty address hides the web view.
                UsageDataWebView.IsVisible = false;
            }
        }

        private async void UsageDataWebView__Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Url))
            {
                // An empty target address is treated as a connection failure and reported by
                // toast.
                await PopupToast.Display(AppResources.DefaultConnectionError, null);
                return;
            }
        }

        private void CurrentPage(string currentPage)
        {
            if (!string.IsNullOrEmpty(currentPage))
            {
                if (currentPage == "login")
                {
                    // Nothing is loaded unless the signed-in profile has a login name.
                    if (!string.IsNullOrEmpty(AuthService.I.UserProfile.UserLoginName))
                    {
                        // The configured query has its {loginName} placeholder replaced with the
                        // user's login name.
                        var loginfo = Config.H5LoadingQuery.Replace("{loginName}",
                            AuthService.I.UserProfile.UserLoginName);

                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // On Android the source change is queued on the main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // "/#" is removed from the base address before the login query is
                                // appended.
                                UsageDataWebView.Source = new UrlWebViewSource
                                {
                                    Url = Config.BaseH5Url.Replace("/#", "") + loginfo
                                };
                            });
                        }
                        else
                        {
                            UsageDataWebView.Source = new UrlWebViewSource
                            {
                                Url = Config.BaseH5Url.Replace("/#", "") + loginfo
                            };
                        }
                    }
                }
            }
        }
    }
}
