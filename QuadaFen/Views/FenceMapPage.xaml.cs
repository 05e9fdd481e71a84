/*
 * Hosts the fence map web page inside a web view and passes the current equipment filter as a JSON
 * query appended to the page URL. On first appearance it shows a refreshing popup and loads the
 * map with an empty filter. The popup is closed by the first Navigated event. The filter toolbar
 * button opens a filter popup, rebuilds searchString from its result and points the web view at a
 * search URL. Afterwards a 33 ms UI timer, and Navigated when the URL contains "search", reload
 * the map with that query. Navigated also saves cookies and reloads after a login URL, or
 * otherwise pushes the app's light or dark theme into the page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using QuadaFen.Consts;
using QuadaFen.Controls;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static QuadaFen.AppShell;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FenceMapPage : ContentPageNoBack
    {
        /// <summary>
        /// Time of the last accepted filter tap; null until the first tap, compared against
        /// Config.ClickIntervalMs to drop rapid repeats.
        /// </summary>
        private DateTime? lastTapTime = null;

        /// <summary>
        /// Kept for the page's lifetime, so the filter popup reopens with the previous selections.
        /// </summary>
        private FenceCreateFilterViewModel filterViewModel = null;
        private Stopwatch stopwatch = new Stopwatch();

        public int CurrentPageLevel { get; set; } = 0;

        /// <summary>
        /// True from construction until the first Navigated event closes the refreshing popup;
        /// OnAppearing only loads the initial URL while it is still true.
        /// </summary>
        public bool Init { get; set; } = false;

        public bool InProgress { get; set; }

        //H5 Search 功能
        public string searchString = null;

        private string _title;

        public string PageTitle
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(PageTitle));
            }
        }

        /// <summary>
        /// The map URL is built as BaseH5Url + pageUrl + pageQuery + searchString, so the JSON
        /// filter becomes the value of the query parameter.
        /// </summary>
        string pageUrl = "fenceMap";

        //QUERY
        string pageQuery = "?query=";

        /// <summary>
        /// Drives the polling timer started in OnAppearing: once OnDisappearing clears it, the next
        /// tick returns false and the timer stops.
        /// </summary>
        private bool pageIsActive;

        /// <summary>
        /// Set by FilterIcon_Clicked after it loads the search URL, and cleared by the timer tick
        /// that reloads the map with the new searchString.
        /// </summary>
        private bool requireNavi = false;

        bool listTapped = false;

        public FenceMapPage()
        {
            Logger.o.Info("FenceMapPage()");
            Init = true;

            InitializeComponent();

            filterViewModel = new FenceCreateFilterViewModel();


            #region CurrentWebView
            // cookie second chance process
            CurrentWebView.RegisterAction((data) => CurrentPage(data));
            // Hides the shell tab bar while this page is shown.
            Shell.SetTabBarIsVisible(this, false);
            #endregion

            CurrentWebView.Navigating += CurrentWebView_Navigating;
            CurrentWebView.Navigated += CurrentWebView_Navigated;

            // Bindings in the XAML, such as PageTitle, resolve against this page's own properties.
            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            // While this page is visible, the shell routes its closing check to OnPageClosing;
            // OnDisappearing clears it again.
            AppShell.PageClosing = OnPageClosing;

            base.OnAppearing();

            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;

            // The Contains check keeps the Clicked handler from being attached twice when the page
            // reappears; the same guard recurs in the navigation handlers.
            if (!ToolbarItems.Contains(FilterIcon))
            {
                FilterIcon.Clicked += FilterIcon_Clicked;
                ToolbarItems.Add(FilterIcon);
            }
            if (Init)
            {
                // The popup stays up until CurrentWebView_Navigated sees Init and closes it.
                await PopupH5Refreshing.DisplayAsync();

                if (searchString == null)
                {
                    // Default filter, serialized as
                    // {"contains":"","serialNumbers":"","machineModelNames":[],"machineTypes":[]},
                    // so the page gets a query with the same shape as one built by
                    // FilterIcon_Clicked.
                    searchString = JsonConvert.SerializeObject(new
                    {
                        contains = "",
                        serialNumbers = "",
                        machineModelNames = new List<string>(),
                        machineTypes = new List<string>()
                    });
                }

                Logger.o.Info("SearchString: " + searchString);
                CurrentWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + pageUrl + pageQuery + searchString) };
                Logger.o.Info("LoadingWebView_Navigated: " + Utility.GetNewUrlv2(Config.BaseH5Url + pageUrl + pageQuery + searchString));
                // On Android the web view is shown at once; on iOS it is made visible in Navigated
                // after a non-login page loads.
                if (Device.RuntimePlatform == "Android")
                {
                    CurrentWebView.IsVisible = true;
                }
            }


            pageIsActive = true;
            stopwatch.Start();

            // Runs on the UI thread about 30 times a second. Each appearance starts a new timer,
            // and each timer stops on the first tick after pageIsActive turns false.
            Device.StartTimer(TimeSpan.FromMilliseconds(33), () =>
            {
                if (requireNavi)
                {
                    Logger.o.Info("SearchString: " + searchString);
                    CurrentWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/" + pageUrl + pageQuery + searchString) };
                    CurrentWebView.IsVisible = true;

                    requireNavi = false;
                }

                if (!pageIsActive)
                {
                    stopwatch.Stop();
                }

                return pageIsActive;
            });
        }

        protected override void OnDisappearing()
        {
            AppShell.PageClosing = null;
            pageIsActive = false;
            IsBackGestureAllowed = false;

            base.OnDisappearing();
        }

        /// <summary>
        /// Completes the shell's waiter with false without waiting, so the waiter is never left
        /// pending.
        /// </summary>
        private async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            Logger.o.Info($"FenceMapPage OnPageClosing");

            bool awaiter = false;

            shouldCancelWaiter.SetResult(awaiter);
        }

        /// <summary>
        /// 控制GestureBack可使用條件
        /// </summary>
        private async Task<bool> CanGoBack()
        {
            try
            {
                // A Source that is not a UrlWebViewSource throws here, and the catch then reports
                // false.
                string currentUrl = ((UrlWebViewSource)CurrentWebView.Source).Url;
                if (Device.RuntimePlatform == "iOS")
                {
                    if (!ToolbarItems.Contains(FilterIcon))
                    {
                        FilterIcon.Clicked += FilterIcon_Clicked;
                        ToolbarItems.Add(FilterIcon);
                    }
                    PageTitle = AppResources.Fence;
                }


                // Back is allowed only away from the site root: a URL equal to BaseH5Url + "/", or
                // an empty one, gives false.
                bool canGo = !string.IsNullOrEmpty(currentUrl) && currentUrl != Config.BaseH5Url + "/";

                return canGo;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        private async void CurrentWebView_LoadingPage(object sender, Controls.WebViewSaveCookie.WebViewLoadingEventArgs e)
        {
            // The back gesture is enabled only when CanGoBack finds the web view on a non-root
            // URL.
            IsBackGestureAllowed = await CanGoBack();
            
        }

        private async void CurrentWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            Logger.o.Info("FenceMapPage: " + e.Url);
            // Map links to api.map.baidu.com are cancelled in the web view and handed to the
            // system launcher.
            if (e.Url.Contains("api.map.baidu.com"))
            {
                e.Cancel = true;
                await Launcher.OpenAsync(e.Url);
            }

            if (e.Url.Contains("fencemap"))
            {
                if (!ToolbarItems.Contains(FilterIcon))
                {
                    FilterIcon.Clicked += FilterIcon_Clicked;
                    ToolbarItems.Add(FilterIcon);
                }
                PageTitle = AppResources.Fence;
            }
        }

        private async void CurrentWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Logger.o.Info("FenceMapWebView_Navigated: " + e.Url);
            if (!ToolbarItems.Contains(FilterIcon))
            {
                FilterIcon.Clicked += FilterIcon_Clicked;
                ToolbarItems.Add(FilterIcon);
            }
            else if (!ToolbarItems.Contains(FilterIcon))
            {
                FilterIcon.Clicked += FilterIcon_Clicked;
                ToolbarItems.Add(FilterIcon);
            }
            // The search URL loaded by FilterIcon_Clicked lands here, and the map is reloaded with
            // the updated searchString.
            if (e.Url != null && e.Url.Contains("search"))
            {
                Logger.o.Info("SearchString: " + searchString);
                CurrentWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/" + pageUrl + pageQuery + searchString) };
                CurrentWebView.IsVisible = true;
            }


            // Only the first navigation after construction closes the refreshing popup shown by
            // OnAppearing.
            if (Init)
            {
                Logger.o.Info($"PopupH5Refreshing.Close()");
                await PopupH5Refreshing.Close();

                Init = false;
            }

            if (!string.IsNullOrEmpty(e.Url))
            {
                if (e.Url != Config.BaseH5Url + "/")
                {
                    // After a login URL, cookies are saved both natively and from the web view.
                    // After a 2-second wait the map is reloaded, and return skips the theme step
                    // for that page.
                    if (Utility.IsLogin( e.Url) )
                    {
                        DependencyService.Get<IHybridCookieSaver>().SaveHttpCookies();
                        CurrentWebView.SaveCookie();

                        await Task.Delay(2000);

                        CurrentWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/" + pageUrl + pageQuery + searchString) };
                        Logger.o.Info("LoadingWebView_Navigated" + Utility.GetNewUrlv2(Config.BaseH5Url + "/" + pageUrl + pageQuery + searchString));
                        return;
                    }
                    else
                    {
                        try
                        {
                            // The app theme is passed to the loaded page by calling its
                            // jsChangeAppTheme function; the call is not awaited.
                            if (Utility.IsAppDarkTheme())
                            {
                                CurrentWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                            }
                            else
                            {
                                CurrentWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.o.Error(ex.StackTrace);
                        }

                        if(Device.RuntimePlatform == "iOS")
                        {
                            CurrentWebView.IsVisible = true;
                        }
                    }
                }
            }
            else
            {
                // A navigation with no URL hides the web view.
                CurrentWebView.IsVisible = false;
            }
        }

        /// <summary>
        /// Registered in the constructor as the web view's action. When the page reports "login"
        /// and a login name is known, the web view is sent to Config.H5LoadingQuery with
        /// {loginName} replaced by that name.
        /// </summary>
        private void CurrentPage(string currentPage)
        {
            Logger.o.Info("FenceMapPage_CurrentPage");

            if (currentPage == "login" && !string.IsNullOrEmpty(AuthService.I.UserProfile.UserLoginName))
            {
                Logger.o.Info("FenceMapPage_Navigated.CurrentPage.LoginPage");

                string loginfo;
                loginfo = Config.H5LoadingQuery.Replace("{loginName}", AuthService.I.UserProfile.UserLoginName);
                if (Device.RuntimePlatform == "Android")
                {
                    // On Android the source change is queued onto the main thread, since this
                    // action may be called from elsewhere.
                    Device.BeginInvokeOnMainThread(
                        () => CurrentWebView.Source = new UrlWebViewSource { Url = Config.BaseH5Url.Replace("/#", "") + loginfo });
                }
                else
                {
                    // Removing "/#" drops the hash-route marker from the base URL, so the loading
                    // query attaches to the bare site address.
                    CurrentWebView.Source = new UrlWebViewSource { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };
                }
            }

        }

        private async void FilterIcon_Clicked(object sender, EventArgs e)
        {
            //防止多點過快閃退
            if (lastTapTime != null)
            {
                // With ClickIntervalMs of 500, a tap within 500 ms of the last accepted one
                // returns without opening the popup.
                if (lastTapTime.Value.AddMilliseconds(Config.ClickIntervalMs) > DateTime.Now) { return; }
            }
            lastTapTime = DateTime.Now;


            // A true result means the user confirmed the filter, and only then are the icon and
            // query rebuilt.
            if (await FenceAddEquipmentFilterPage.DisplayAsync(filterViewModel))
            {
                Logger.o.Info("FenceAddEquipmentFilterPage.Contains: " + filterViewModel.Contains + "id:" + filterViewModel.SerialNumber + "MachineModelName:" + filterViewModel.MachineModelName + "MachineTypes:" + filterViewModel.MachineTypes);


                // The toolbar icon shows toolbar_filter0 when all four checked fields are empty,
                // otherwise toolbar_filter1.
                if (string.IsNullOrEmpty(filterViewModel.Contains)
                    && string.IsNullOrEmpty(filterViewModel.SerialNumber)
                    && string.IsNullOrEmpty(filterViewModel.MachineModelName)
                    && string.IsNullOrEmpty(filterViewModel.MachineType))
                {
                    FilterIcon.IconImageSource = "toolbar_filter0";
                }
                else
                {
                    FilterIcon.IconImageSource = "toolbar_filter1";
                }

                #region SerialNumber處理 (多資料範圍用空白鍵區分)
                string serialNumber = "";

                if (filterViewModel.SerialNumber != null && filterViewModel.SerialNumber.Length > 0)
                {
                    // Spaces become commas, so "A1 B2" becomes "A1,B2".
                    serialNumber = filterViewModel.SerialNumber.Replace(" ", ",");
                }
                #endregion
                #region MachineModelName處理 (多資料範圍用逗號區分)
                List<string> machineModelName = new List<string>();

                if (filterViewModel.MachineModelName != null && filterViewModel.MachineModelName.Length > 0)
                {
                    // Split on commas without trimming, so "M1,M2" becomes ["M1","M2"] and "M1,
                    // M2" keeps the leading space on " M2".
                    machineModelName = filterViewModel.MachineModelName.Split(',').ToList();
                }
                #endregion

                searchString = JsonConvert.SerializeObject(new
                {
                    contains = filterViewModel.Contains,
                    serialNumbers = serialNumber,
                    machineModelNames = machineModelName,
                    machineTypes = filterViewModel.MachineTypes
                });

                Logger.o.Info(searchString);
                // The search URL is loaded first. requireNavi then has the timer, or Navigated for
                // the search URL, load the map with the new searchString.
                CurrentWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrl(Config.BaseH5Url + "/" + "search") };
                requireNavi = true;
            }
        }
    }
}
