/*
 * Hosts a web view that shows the trajectory H5 page for one serial number and connects it to the
 * app's back navigation, theme and login. The first appearance shows a refreshing popup and loads
 * the page, and the first Navigated event closes the popup and clears Init. While the page is
 * visible, AppShell.PageClosing routes back requests here, so the web view steps back through its
 * own history while the web content reports a page other than "trajectory". A "login" report from
 * the web content loads a login URL for the signed-in user. Once a login URL has loaded, cookies
 * are saved and the trajectory page is reloaded.
 */
using System;
using QuadaFen.Consts;
using Xamarin.Forms.Xaml;
using QuadaFen.Resources;
using System.Threading.Tasks;
using QuadaFen.Services;
using QuadaFen.Util;
using Xamarin.Forms;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DrivingTrajectoryPage : Controls.ContentPageNoBack
    {
        private ViewModels.ServiceManualViewModel _viewModel;

        /// <summary>
        /// Serial number sent to the H5 page as the SN query value.
        /// </summary>
        public string _serialNumber { get; set; }

        /// <summary>
        /// Set to the Shell navigation stack depth on each appearance.
        /// </summary>
        public int CurrentPageLevel { get; set; }

        /// <summary>
        /// True from construction until the first Navigated event; while set, each appearance shows
        /// the popup and reloads the trajectory URL.
        /// </summary>
        public bool Init { get; set; }

        public bool InProgress { get; set; }

        public DrivingTrajectoryPage(string serialNumber)
        {
            Init = true;
            Logger.o.Info("DrivingTrajectoryPageWebView()");
            InitializeComponent();

            // Strings sent back by the web content go to CurrentPage, which acts only on "login".
            DrivingTrajectoryPageWebView.RegisterAction(data => CurrentPage(data));
            this.BindingContext = _viewModel = new ViewModels.ServiceManualViewModel();
            _serialNumber = serialNumber;
            Logger.o.Info($"DrivingTrajectoryPageWebView().serialNumber{serialNumber}");


            // On a theme change the current URL is passed through Utility.GetNewUrl again and
            // reloaded; the cast relies on every source set here being a UrlWebViewSource.
            Xamarin.Forms.MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) => {
                var oldUrl = ((Xamarin.Forms.UrlWebViewSource)DrivingTrajectoryPageWebView.Source).Url;
                DrivingTrajectoryPageWebView.Source = new Xamarin.Forms.UrlWebViewSource { Url = Utility.GetNewUrl(oldUrl) };
                DrivingTrajectoryPageWebView.Reload();
            });
            Shell.SetTabBarIsVisible(this, false);
        }
        protected override async void OnAppearing()
        {
            // Registered only while visible; OnDisappearing clears it, so back requests on other
            // pages are not handled here.
            AppShell.PageClosing = OnPageClosing;
            base.OnAppearing();
            this.CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
            if (Init)
            {
                await PopupH5Refreshing.DisplayAsync();
                // For serial "A1" this gives "?SN=A1", so the URL before GetNewUrl is BaseH5Url +
                // "Trajectory?SN=A1".
                string strQueryPara = "?SN={serialNumber}".Replace("{serialNumber}", _serialNumber);

                DrivingTrajectoryPageWebView.Source = new Xamarin.Forms.UrlWebViewSource { Url = Utility.GetNewUrl(Config.BaseH5Url + "Trajectory" + strQueryPara) };

                Logger.o.Info($"LoadingWebView_Navigated{Utility.GetNewUrl(Config.BaseH5Url + "Trajectory" + strQueryPara)}");
                // Android shows the web view at once; iOS shows it only in Navigated, after a URL
                // that is not a login URL has loaded.
                if (Device.RuntimePlatform == Device.Android)
                {
                    DrivingTrajectoryPageWebView.IsVisible = true;
                }
            }
        }

        protected override void OnDisappearing()
        {
            AppShell.PageClosing = null;
            // Swipe-back stays off until the LoadingPage handler finds that CanGoBack is true.
            this.IsBackGestureAllowed = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// The shell awaits this result, and true cancels the close because the web view went back
        /// instead. CanGoBack runs twice, once for the log and once for the decision, so the script
        /// is evaluated twice.
        /// </summary>
        private async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            Logger.o.Info("DrivingTrajectoryPageWebView OnPageClosing");
            bool cancel = false;
            Logger.o.Info(await CanGoBack());
            if (await CanGoBack())
            {
                DrivingTrajectoryPageWebView.GoBack();
                cancel = true;
            }
            shouldCancelWaiter.SetResult(cancel);
        }

        private async void DrivingTrajectoryPageWebView_LoadingPage(object sender, Controls.WebViewSaveCookie.WebViewLoadingEventArgs e)
        {
            // Recomputed on each page load, so swipe-back works only while the web content is
            // below its start page.
            this.IsBackGestureAllowed = await CanGoBack();
        }

        /// <summary>
        /// True only when the source URL is non-empty and is not BaseH5Url + "/", and currentPage()
        /// returns a non-empty value other than "trajectory". For example, "detail" gives true and
        /// "trajectory" gives false. Any exception gives false. On iOS it also pushes the app theme
        /// into the page without awaiting it.
        /// </summary>
        async Task<bool> CanGoBack()
        {
            try
            {
                var source = (Xamarin.Forms.UrlWebViewSource)DrivingTrajectoryPageWebView.Source;
                var url = source.Url;
                var currentPage = await DrivingTrajectoryPageWebView.EvaluateJavaScriptAsync("currentPage()");
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (Utility.IsAppDarkTheme())
                    {
                        DrivingTrajectoryPageWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                    }
                    else
                    {
                        DrivingTrajectoryPageWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                    }
                }
                return
                    !string.IsNullOrEmpty(url) &&
                    !string.IsNullOrEmpty(currentPage) &&
                    currentPage != "trajectory" &&
                    url != Config.BaseH5Url + "/";
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        private async void DrivingTrajectoryPageWebView_Navigated(object sender, Xamarin.Forms.WebNavigatedEventArgs e)
        {
            Logger.o.Info("DrivingTrajectoryPageWebView_Navigated");
            var currentPage = await DrivingTrajectoryPageWebView.EvaluateJavaScriptAsync("currentPage()");
            Logger.o.Info(currentPage);
            // Closes the popup on the first navigation only, whichever URL loaded.
            if (Init)
            {
                await PopupH5Refreshing.Close();
                Init = false;
            }

            if (!string.IsNullOrEmpty(e.Url))
            {
                // The bare root URL gets no cookie, theme or visibility handling.
                if (e.Url != Config.BaseH5Url + "/")
                {
                    if (Utility.IsLogin(e.Url))
                    {
                        // Cookies are saved twice, through the platform cookie saver and through
                        // the control, before the delay and the reload.
                        Xamarin.Forms.DependencyService.Get<IHybridCookieSaver>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance).SaveHttpCookies();

                        DrivingTrajectoryPageWebView.SaveCookie();
                        // Waits two seconds, without blocking the UI thread, so the cookies saved
                        // just above can be persisted before the trajectory page is reloaded with
                        // them.
                        await Task.Delay(2000);

                        string strQueryPara = "?SN={serialNumber}".Replace("{serialNumber}", _serialNumber);
                        DrivingTrajectoryPageWebView.Source = new Xamarin.Forms.UrlWebViewSource { Url = Utility.GetNewUrl(Config.BaseH5Url + "Trajectory" + strQueryPara) };

                        Logger.o.Info($"DrivingTrajectoryPageWebView_Navigated{Utility.GetNewUrl(Config.BaseH5Url + "Trajectory" + strQueryPara)}");
                    }
                    else
                    {
                        try
                        {
                            if (Utility.IsAppDarkTheme())
                            {
                                DrivingTrajectoryPageWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                            }
                            else
                            {
                                DrivingTrajectoryPageWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.o.Error(ex.StackTrace);
                        }
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            DrivingTrajectoryPageWebView.IsVisible = true;
                        }
                    }
                }
            }
            else
            {
                // An empty navigated URL hides the web view.
                DrivingTrajectoryPageWebView.IsVisible = false;
            }
        }

        private async void CurrentPage(string currentPage)
        {
            Logger.o.Info("DrivingTrajectoryWebView_CurrentPage");
            // Reloads only for "login" and only when the signed-in user has a login name; other
            // values are ignored.
            if (currentPage == "login")
            {
                if (string.IsNullOrEmpty(AuthService.I.UserProfile.UserLoginName))
                    return;

                Logger.o.Info($"DrivingTrajectoryWebView_CurrentPage_loggingin");

                // {loginName} in Config.H5LoadingQuery is replaced by the user's login name, and
                // the result is appended to BaseH5Url with "/#" removed. A base "X/#/" becomes
                // "X/".
                var loginfo = Config.H5LoadingQuery.Replace("{loginName}", AuthService.I.UserProfile.UserLoginName);
                // On Android the source is set through BeginInvokeOnMainThread; on iOS it is set
                // directly.
                if (Device.RuntimePlatform == Device.Android)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DrivingTrajectoryPageWebView.Source = new Xamarin.Forms.UrlWebViewSource { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };
                    });
                }
                else
                {
                    DrivingTrajectoryPageWebView.Source = new Xamarin.Forms.UrlWebViewSource { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };
                }
            }
        }
    }
}
