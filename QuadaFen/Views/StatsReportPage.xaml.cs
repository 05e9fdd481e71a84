/*
 * Shows report charts in a web view, building the chart URL from a JSON query made from a shared
 * equipment filter view model. The first appearance loads the charts with a default empty query
 * behind a refreshing popup, and the first Navigated event closes that popup. A timer started in
 * OnAppearing watches the isSearching and requireNavi flags and reloads the charts with a query
 * rebuilt by SetSearchString. Navigated also handles login pages by saving cookies and reloading,
 * and otherwise sends the app theme into the page through JavaScript.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using Newtonsoft.Json;
using QuadaFen.Consts;
using QuadaFen.Util;
using QuadaFen.Models;
using QuadaFen.Controls;
using QuadaFen.ViewModels;
using Xamarin.Forms.Xaml;
using QuadaFen.Resources;
using QuadaFen.Services;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatsReportPage : ContentPageNoBack
    {
        private EquipmentDetailViewModel _viewModel;
        /// <summary>
        /// JSON query appended to the reportCharts URL; null until OnAppearing fills in a default
        /// or SetSearchString rebuilds it from the filter.
        /// </summary>
        public string searchString = null;
        /// <summary>
        /// Filter state passed to the constructor; SetSearchString reads it on each rebuild, so
        /// changes made to it elsewhere show up on the next reload.
        /// </summary>
        EquipmentV2FilterViewModel filterViewModel = null;
        /// <summary>
        /// Set through the SetValue message; the timer turns it into a trip to the search page
        /// followed by a chart reload.
        /// </summary>
        public bool isSearching = false;
        /// <summary>
        /// When true, the next timer tick rebuilds the query, reloads the charts and clears the
        /// flag.
        /// </summary>
        public bool requireNavi = false;

        /// <summary>
        /// Depth of the Shell navigation stack, recorded on each appearance.
        /// </summary>
        public int CurrentPageLevel { get; set; }
        /// <summary>
        /// True from construction until the first Navigated event closes the popup; while it is
        /// true, each appearance reloads the charts behind the popup.
        /// </summary>
        public bool Init { get; set; }
        public bool InProgress { get; set; }
        /// <summary>
        /// Cleared in OnDisappearing so the running timer stops on its next tick.
        /// </summary>
        bool pageVisible;
        /// <summary>
        /// Keeps a second timer from starting while one is still running.
        /// </summary>
        bool timerActive;

        public StatsReportPage(EquipmentV2FilterViewModel equipmentV2FilterViewModel)
        {
            Logger.o.Info("StatsReportWebView()");

            Init = true;

            InitializeComponent();
            filterViewModel = equipmentV2FilterViewModel;
            // Values sent from the web page go to CurrentPage, which acts only on the value
            // "login".
            StatsReportWebView.RegisterAction(data => CurrentPage(data));

            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) => {
                // The cast relies on the source being a UrlWebViewSource, which is the only kind
                // this class assigns; the current URL is passed through GetNewUrlv2 again and
                // reloaded.
                var url = (StatsReportWebView.Source as UrlWebViewSource).Url;
                StatsReportWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(url) };
                StatsReportWebView.Reload();
            });

            // The flag is only stored here; the timer acts on it at its next tick.
            MessagingCenter.Subscribe<EquipmentReportPage, bool>(this, "SetValue", (sender, value) => {
                this.isSearching = value;
            });

            Shell.SetTabBarIsVisible(this, false);
        }

        protected override async void OnAppearing()
        {
            // Hooks Shell back navigation to OnPageClosing; OnDisappearing clears the hook.
            AppShell.PageClosing = this.OnPageClosing;
            base.OnAppearing();
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
            if (Init)
            {
                await PopupH5Refreshing.DisplayAsync();
                // Default query with page 1 and empty lists, used only when nothing set
                // searchString before the first appearance.
                if (searchString == null)
                {
                    searchString = JsonConvert.SerializeObject(new
                    {
                        PageIndex = 1,
                        Contains = new List<string>(),
                        SerialNumber = new List<string>(),
                        ProductFamilyCode = new List<string>(),
                        Group = new List<string>(),
                    });
                }

                Logger.o.Info(searchString);
                StatsReportWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + $"/reportCharts?query=" + searchString) };
                Logger.o.Info("LoadingWebView_Navigated: " + Utility.GetNewUrlv2(Config.BaseH5Url + $"/reportCharts?query=" + searchString));
                // Android shows the view right away; iOS waits until Navigated reaches a non-login
                // page.
                if (Device.RuntimePlatform == Device.Android)
                {
                    StatsReportWebView.IsVisible = true;
                };
            }

            pageVisible = true;
            if (!timerActive)
            {
                timerActive = true;
                // Polls about 30 times a second while the page is shown and stops once the page
                // has disappeared; it is started again on the next appearance.
                Device.StartTimer(TimeSpan.FromMilliseconds(33), () =>
                {
                    // Ends this timer and clears timerActive, so the next OnAppearing can start a
                    // fresh one.
                    if (!pageVisible)
                    {
                        timerActive = false;
                        return false;
                    }

                    // Both blocks can run in one tick: the source is set to the search page and
                    // then at once replaced by the rebuilt reportCharts URL.
                    if (isSearching)
                    {
                        StatsReportWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/search") };
                        isSearching = false;
                        requireNavi = true;
                    }

                    if (requireNavi)
                    {
                        SetSearchString();
                        Logger.o.Info("SearchString: " + searchString);
                        StatsReportWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + $"/reportCharts?query=" + searchString) };
                        StatsReportWebView.IsVisible = true;
                        requireNavi = false;
                    }
                    return true;
                });
            }
        }

        protected override void OnDisappearing()
        {
            // Whenever the page closes, don't forget to unsubscribe from the event.
            AppShell.PageClosing = null;

            // Back gestures are turned off on leaving; LoadingPage sets them again from CanGoBack.
            IsBackGestureAllowed = false;
            pageVisible = false;

            base.OnDisappearing();
        }

        /// <summary>
        /// Completes the waiter with true only after stepping back in the web view history; because
        /// CanGoBack always yields false, the waiter is always completed with false and GoBack is
        /// never called.
        /// </summary>
        private async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            Logger.o.Info("UsageDataWebView OnPageClosing");
            var result = false;
            if (await CanGoBack())
            {
                StatsReportWebView.GoBack();
                result = true;
            }
            shouldCancelWaiter.SetResult(result);
        }


        async void StatsReportWebView_LoadingPage(object sender, WebViewSaveCookie.WebViewLoadingEventArgs e)
        {
            this.IsBackGestureAllowed = await CanGoBack();
        }
        /// <summary>
        /// Always completes with false, so back gestures stay disabled and OnPageClosing never
        /// steps back in the web view.
        /// </summary>
        Task<bool> CanGoBack()
        {
            return Task.FromResult(false);
        }

        async void StatsReportWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Logger.o.Info("UsageDataWebView_Navigated");
            // The first navigation of any kind closes the popup opened by OnAppearing and ends the
            // initial-load phase.
            if (Init)
            {
                await PopupH5Refreshing.Close();
                Init = false;
            }
            // A URL containing "search" makes the view reload the charts with a query rebuilt from
            // the current filter.
            if (!string.IsNullOrEmpty(e.Url) && e.Url.Contains("search"))
            {
                SetSearchString();
                Logger.o.Info("SearchString: " + searchString);
                StatsReportWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + $"/reportCharts?query=" + searchString) };
                StatsReportWebView.IsVisible = true;
            }
            if (!string.IsNullOrEmpty(e.Url))
            {
                Logger.o.Info("UsageDataWebView_Navigated.URLISNULL?");
                // The bare base URL is ignored; any other URL is treated either as a login page or
                // as a loaded page.
                if (e.Url != Config.BaseH5Url + "/")
                {
                    Logger.o.Info("UsageDataWebView_Navigated.URLISNULL?" + e.Url);
                    if (Utility.IsLogin(e.Url))
                    {
                        Logger.o.Info("UsageDataWebView_Navigated.ISLOGIN?" + e.Url);
                        // Cookies are saved before the delay and reload, so the chart request
                        // carries the new session.
                        DependencyService.Get<IHybridCookieSaver>(DependencyFetchTarget.GlobalInstance).SaveHttpCookies();
                        StatsReportWebView.SaveCookie();
                        // Waits two seconds, without blocking the UI thread, after saving cookies,
                        // before reloading the charts with the refreshed session.
                        await Task.Delay(2000);
                        SetSearchString();
                        StatsReportWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + $"/reportCharts?query=" + searchString) };
                        Logger.o.Info("LoadingWebView_Navigated" + Utility.GetNewUrlv2(Config.BaseH5Url + $"/reportCharts?query=" + searchString));

                    }
                    else
                    {
                        try
                        {
                            // Keeps the page theme in line with the app theme after each non-login
                            // navigation.
                            if (Utility.IsAppDarkTheme())
                            {
                                StatsReportWebView.EvaluateJavaScriptAsync($"jsChangeAppTheme('dark')");
                            }
                            else
                            {
                                StatsReportWebView.EvaluateJavaScriptAsync($"jsChangeAppTheme('light')");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.o.Error(ex.StackTrace);
                        }

                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            StatsReportWebView.IsVisible = true;
                        }
                    }
                }
            }
            else
            {
                // A navigation with no URL hides the view.
                StatsReportWebView.IsVisible = false;
            }
        }

        async void StatsReportWebView__Navigating(object sender, WebNavigatingEventArgs e)
        {
            // A navigation request with no URL is reported as a connection error toast.
            if (string.IsNullOrEmpty(e.Url))
            {
                await PopupToast.Display(AppResources.DefaultConnectionError);
            }
        }

        void CurrentPage(string currentPage)
        {
            // Acts only when the page reports "login" and a login name is known; the target is the
            // base URL with "/#" removed plus H5LoadingQuery with {loginName} replaced by that
            // name.
            if (currentPage == "login" && !string.IsNullOrEmpty(AuthService.I.UserProfile.UserLoginName))
            {
                Logger.o.Info("UsageDataWebView_Navigated.CurrentPage.LoginPage");
                if (Device.RuntimePlatform == Device.Android)
                {
                    string loginfo = Config.H5LoadingQuery.Replace("{loginName}", AuthService.I.UserProfile.UserLoginName);
                    // On Android the source is set through BeginInvokeOnMainThread, so the change
                    // runs on the UI thread whichever thread delivered the message; other
                    // platforms set it directly.
                    Device.BeginInvokeOnMainThread(new Action(() =>
                    {

                        StatsReportWebView.Source = new UrlWebViewSource { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };

                    }));
                }
                else
                {
                    string loginfo = Config.H5LoadingQuery.Replace("{loginName}", AuthService.I.UserProfile.UserLoginName);
                    StatsReportWebView.Source = new UrlWebViewSource { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };
                }
            }
        }

        /// <summary>
        /// Rebuilds searchString from the filter and always resets PageIndex to 1.
        /// </summary>
        private void SetSearchString()
        {
            List<string> arr = new List<string>();
            List<string> dealerStr = new List<string>();
            // A null or empty value gives an empty list; otherwise the value is split on commas
            // with empty entries kept, so "A,,B" gives ["A", "", "B"].
            if (filterViewModel.DealerId != null && filterViewModel.DealerId.Length > 0)
            {
                dealerStr = filterViewModel.DealerId.Split(new char[] { ',' }).ToList();
            }
            else
            {
                dealerStr = new List<string>();
            }
            List<string> modelStr = new List<string>();
            if (filterViewModel.MachineModelName != null && filterViewModel.MachineModelName.Length > 0)
            {
                modelStr = filterViewModel.MachineModelName.Split(new char[] { ',' }).ToList();
            }
            string usageStart = null;
            string usageEnd = null;
            Logger.o.Info("Parsing Date Start");
            // Filter dates must match the current culture's short date pattern followed by its
            // long time pattern; a string in another format makes ParseExact throw
            // FormatException, which is not caught here.
            string shortDatePattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern
                                      + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;

            if (filterViewModel.WarrantyStartDate != null)
            {
                // A matching date string comes out as yyyy-MM-dd with the time part dropped; a
                // null date stays null in the query.
                usageStart = DateTime.ParseExact(filterViewModel.WarrantyStartDate, shortDatePattern, null).ToString("yyyy-MM-dd");

            }
            if (filterViewModel.WarrantyEndDate != null)
            {
                usageEnd = DateTime.ParseExact(filterViewModel.WarrantyEndDate, shortDatePattern, null).ToString("yyyy-MM-dd");
            }

            Logger.o.Info("Parsing Date End");

            string hourStart = null;
            string hourEnd = null;
            // Both hour bounds are sent when either one is non-zero, so min 0 and max 500 send "0"
            // and "500", while 0 and 0 send null for both.
            if (filterViewModel.TotalHoursMin != 0 || filterViewModel.TotalHoursMax != 0)
            {
                hourStart = filterViewModel.TotalHoursMin.ToString();
                hourEnd = filterViewModel.TotalHoursMax.ToString();
            }
            string serialNumber = null;
            if (filterViewModel.SerialNumber != null)
            {
                serialNumber = filterViewModel.SerialNumber;
            }

            // Zone is always an empty list, and AreaCode and Country both carry LocationCode.
            searchString = JsonConvert.SerializeObject(new
            {
                PageIndex = 1,
                Contains = filterViewModel.Contains,
                SerialNumber = serialNumber,
                ProductFamilyCode = modelStr,
                Group = filterViewModel.MachineTypes,
                DealerCode = dealerStr,
                Zone = arr,
                FuelConsumptionHumin = hourStart,
                FuelConsumptionHumax = hourEnd,
                WarrantyStarted = filterViewModel.Status,
                UsageStartDate = usageStart,
                UsageEndDate = usageEnd,
                AreaCode = filterViewModel.LocationCode,
                Country = filterViewModel.LocationCode,
            });
            Logger.o.Info(searchString);
        }
    }
}
