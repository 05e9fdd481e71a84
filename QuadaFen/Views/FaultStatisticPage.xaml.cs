/*
 * Shows the fault statistics chart in a web view and keeps its URL in step with the filter view
 * model. The constructor wires the web view callback and two messaging subscriptions. On first
 * appearance, OnAppearing loads the chart with an empty query and starts a 33 ms timer that reacts
 * to the isSearching and requireNavi flags. SetSearchString turns the filter fields into the JSON
 * query appended to every faultChart URL. The Navigated handler closes the first-load popup, sends
 * search and login pages back to the chart, and otherwise pushes the app theme into the page by
 * script.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json;
using QuadaFen.Consts;
using QuadaFen.Controls;
using static QuadaFen.Controls.WebViewSaveCookie;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaultStatisticPage : ContentPageNoBack
    {
        /// <summary>
        /// Set on each appearance to the Shell navigation stack depth; nothing on this page reads
        /// it.
        /// </summary>
        public int CurrentPageLevel { get; set; }
        /// <summary>
        /// JSON query text appended to the faultChart URL; null until OnAppearing or
        /// SetSearchString fills it.
        /// </summary>
        public string searchString;
        FaultAlertFilterViewModel filterViewModel;
        /// <summary>
        /// Set by the "SetValue" message from FaultAlertPage and consumed by the polling timer,
        /// which resets it to false after loading the search page.
        /// </summary>
        public bool isSearching = false;
        /// <summary>
        /// Set by the timer when a search was requested, so the same or a later tick rebuilds the
        /// query and reloads the chart.
        /// </summary>
        public bool requireNavi = false;
        /// <summary>
        /// True from construction until the first Navigated event; while true, each appearance
        /// shows the refreshing popup and loads the initial chart URL.
        /// </summary>
        public bool Init { get; set; }
        public bool InProgress { get; set; }
        /// <summary>
        /// Cleared in OnDisappearing so the running timer stops itself on its next tick.
        /// </summary>
        bool pageVisible;
        /// <summary>
        /// Keeps a second timer from starting. If the page disappears and reappears within one 33
        /// ms tick, pageVisible is true again before the old timer checks it, so that timer keeps
        /// running and none is added.
        /// </summary>
        bool timerActive;



        public FaultStatisticPage(FaultAlertFilterViewModel faultAlertFilterViewModel)
        {
            Logger.o.Info("FaultStatisticPage()");
            Init = true;
            InitializeComponent();
            filterViewModel = faultAlertFilterViewModel;

            // Messages posted by the hosted page go to CurrentPage, which only acts on the value
            // "login".
            FaultStatisticWebView.RegisterAction((data) => {
                CurrentPage(data);
            });

            /* Subscribe theme change message */
            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) =>
            {
                // Takes the currently loaded URL, rebuilds it through Utility.GetNewUrlv2 and
                // reloads, so the page keeps its place after a theme change.
                var oldUrl = ((UrlWebViewSource)FaultStatisticWebView.Source).Url;
                var newUrl = Utility.GetNewUrlv2(oldUrl);
                FaultStatisticWebView.Source = (new UrlWebViewSource()
                {
                    Url = newUrl
                });
                FaultStatisticWebView.Reload();
            });

            // The message key is the string produced by nameof(SetValue), so senders must use that
            // same key.
            MessagingCenter.Subscribe<FaultAlertPage, bool>(this,nameof(SetValue),(sender,value) => {
                isSearching = value;
            });

            // Hides the Shell tab bar while this page is shown.
            Shell.SetTabBarIsVisible(this, false);
        }

        protected async override void OnAppearing()
        {

            /* Attach page closing delegate */
            AppShell.PageClosing = OnPageClosing;

            base.OnAppearing();

            /* Get the number of page level */
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;

            // Init stays true until the first navigation completes, so an early reappearance
            // repeats this popup and initial load.
            if (Init)
            {
                /* Refreshing Popup active */
                await PopupH5Refreshing.DisplayAsync();
                // A query set before the first appearance is kept; otherwise every filter starts
                // as an empty list.
                if (searchString == null)
                    searchString = JsonConvert.SerializeObject(new
                    {
                        serialNumber = new List<string>(),
                        machineModelName = new List<string>(),
                        machineType = new List<string>(),
                        userId = new List<string>()
                    });
                Logger.o.Info(searchString);
                FaultStatisticWebView.Source = (new UrlWebViewSource()
                {
                    Url = Utility.GetNewUrlv2(Config.BaseH5Url + "faultChart?query=" + searchString)
                });
                Logger.o.Info("LoadingWebView_Navigated: " + Utility.GetNewUrlv2(Config.BaseH5Url + "faultChart?query=" + searchString));
                // On Android the web view is made visible here. On iOS it is made visible only
                // after a non-login page finishes navigating.
                if (Device.RuntimePlatform == Device.Android)
                    FaultStatisticWebView.IsVisible = true;
            }

            pageVisible = true;
            if (!timerActive)
            {
                timerActive = true;
                // This 33 ms timer polls isSearching and requireNavi while the page is shown and
                // stops once the page has disappeared; it is started again on the next appearance.
                Device.StartTimer(TimeSpan.FromMilliseconds(33), () =>
                {
                    if (!pageVisible)
                    {
                        timerActive = false;
                        return false;
                    }

                    // Both branches can run in one tick: the /search source is set, and then
                    // requireNavi immediately replaces it with the chart URL built from the
                    // current filters.
                    if (isSearching)
                    {
                        FaultStatisticWebView.Source = (new UrlWebViewSource()
                        {
                            Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/search")
                        });
                        isSearching = false;
                        requireNavi = true;
                        Logger.o.Info("FaultStatisticPage().isSearching: " + isSearching.ToString());
                    }

                    if (requireNavi)
                    {
                        SetSearchString();
                        Logger.o.Info("SearchString: " + searchString);
                        FaultStatisticWebView.Source = (new UrlWebViewSource()
                        {
                            Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/faultChart?query=" + searchString)
                        });
                        FaultStatisticWebView.IsVisible = true;
                        requireNavi = false;
                    }

                    return true;
                });
            }
        }

        protected override void OnDisappearing()
        {
            /* Detach page closing delegate */
            AppShell.PageClosing = null;
            // Back gestures stay off once the page is hidden; they are re-evaluated on the next
            // LoadingPage event.
            IsBackGestureAllowed = false;
            pageVisible = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Shell awaits the waiter's result, where true means stay on the page. Because CanGoBack
        /// returns false, the result is always false and the page is popped.
        /// </summary>
        async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            Logger.o.Info("UsageDataWebView OnPageClosing");
            bool result = false; // By default, we don't prevent the Shell from popping the current page
            if (await CanGoBack())
            {
                // Block going back...
                FaultStatisticWebView.GoBack();
                result = true;
            }

            // Setting the result allows the wait task to complete
            shouldCancelWaiter.SetResult(result);
        }

        async void FaultStatisticWebView_LoadingPage(object sender, WebViewLoadingEventArgs e)
        {
            // Mirrors CanGoBack, so the back gesture is disabled whenever a page loads.
            IsBackGestureAllowed = await CanGoBack();
        }

        async Task<bool> CanGoBack()
        {
            return false;
        }

        async void FaultStatisticWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Logger.o.Info("FaultStatisticWebView_Navigated");
            // The first completed navigation ends the initial loading state started in
            // OnAppearing.
            if (Init)
            {
                await PopupH5Refreshing.Close();
                Init = false;
            }

            // Any URL containing "search" is replaced by the chart URL with the current filters.
            if (e.Url != null && e.Url.Contains("search"))
            {
                SetSearchString();
                Logger.o.Info("SearchString: " + searchString);
                FaultStatisticWebView.Source = (new UrlWebViewSource()
                {
                    Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/faultChart?query=" + searchString)
                });
                FaultStatisticWebView.IsVisible = true;
            }
            if (!string.IsNullOrEmpty(e.Url))
            {
                Logger.o.Info("FaultStatisticWebView_Navigated.URLISNULL?");
                // Navigation to the bare base URL with a trailing slash is ignored.
                if (e.Url != Config.BaseH5Url + "/")
                {
                    Logger.o.Info("FaultStatisticWebView_Navigated.URLISNULL?" + e.Url);
                    // After login, cookies are stored in both the platform manager and the app
                    // before the chart is requested again.
                    if (Utility.IsLogin(e.Url))
                    {
                        Logger.o.Info("FaultStatisticWebView_Navigated.ISLOGIN?" + e.Url);
                        /* Save http cookies to platform's cookie manager */
                        DependencyService.Get<IHybridCookieSaver>().SaveHttpCookies();

                        /* Save cookies to phone for future use */
                        FaultStatisticWebView.SaveCookie();
                        // Waits two seconds, without blocking the calling thread, after saving
                        // cookies, before the chart URL is requested with the stored session.
                        await Task.Delay(2000);
                        SetSearchString();
                        FaultStatisticWebView.Source = (new UrlWebViewSource()
                        {
                            Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/faultChart?query=" + searchString)
                        });
                        Logger.o.Info("FaultStatisticWebView_Navigated" + Utility.GetNewUrlv2(Config.BaseH5Url + "/faultChart?query=" + searchString));
                    }
                    else
                    {
                        // Tells the page which theme to use, based on Utility.IsAppDarkTheme.
                        try
                        {
                            if (Utility.IsAppDarkTheme())
                                FaultStatisticWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                            else
                                FaultStatisticWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                        }
                        catch (Exception xx)
                        {
                            Logger.o.Error(xx.StackTrace);
                        }

                        if (Device.RuntimePlatform == Device.iOS)
                            FaultStatisticWebView.IsVisible = true;
                    }
                }
            }
            else
            {
                // A null or empty URL hides the web view.
                FaultStatisticWebView.IsVisible = false;
            }
        }

        async void FaultStatisticWebView__Navigating(object sender, WebNavigatingEventArgs e)
        {
            // An empty target URL only shows a connection error toast; the navigation itself is
            // not cancelled.
            if (string.IsNullOrEmpty(e.Url))
            {
                await PopupToast.Display(AppResources.DefaultConnectionError, null);
            }
            return;
        }

        void CurrentPage(string currentPage)
        {
            // Requires a known login name, which is substituted for {loginName} in
            // Config.H5LoadingQuery and appended to the base URL with "/#" removed.
            if (currentPage == "login" && !string.IsNullOrEmpty(AuthService.I.UserProfile.UserLoginName))
            {
                Logger.o.Info("FaultStatisticWebView_Navigated.CurrentPage.LoginPage");
                var loginfo = Config.H5LoadingQuery.Replace("{loginName}", AuthService.I.UserProfile.UserLoginName);
                // On Android the source change is posted to the main thread; other platforms set
                // it directly.
                if (Device.RuntimePlatform == Device.Android)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FaultStatisticWebView.Source = (new UrlWebViewSource()
                        {
                            Url = Config.BaseH5Url.Replace("/#", "") + loginfo
                        });
                    });
                }
                else
                {
                    FaultStatisticWebView.Source = (new UrlWebViewSource()
                    {
                        Url = Config.BaseH5Url.Replace("/#", "") + loginfo
                    });
                }
            }
        }

        /// <summary>
        /// Rebuilds searchString from the filter view model, always sending dealerCd as an empty
        /// list.
        /// </summary>
        void SetSearchString()
        {
            
            List<string> userIdList = new List<string>();
           
            // Splits on commas without trimming, so "a, b" becomes ["a", " b"]; null or empty
            // gives an empty list.
            if (filterViewModel.UserId != null && filterViewModel.UserId.Length > 0)
            {
                userIdList = filterViewModel.UserId.Split(',').ToList();
            }
            else
            {
                userIdList = new List<string>();
            }
            List<string> machineModelNames = new List<string>();
            if (filterViewModel.MachineModelName != null && filterViewModel.MachineModelName.Length > 0)
            {
                machineModelNames = filterViewModel.MachineModelName.Split(',').ToList();
            }
            // The serial number is sent as a single string or null, unlike the list used in the
            // initial query.
            string serialnumber = null;
            if (filterViewModel.SerialNumber != null)
            {
                serialnumber = filterViewModel.SerialNumber;
            }
            // Newtonsoft writes null members by default, so an absent serial number appears as
            // "serialNumber":null.
            searchString = JsonConvert.SerializeObject(new
            {
                serialNumber = serialnumber,
                machineModelName = machineModelNames,
                machineType = filterViewModel.MachineTypes,
                userId = userIdList,
                dealerCd = new List<string>()
            });
            Logger.o.Info(searchString);
        }

    }
}
