/*
 * Hosts a web view that shows the equipment overview H5 page and keeps the native toolbar, title
 * and back handling in step with the URL and page shown. The first appearance loads the overview
 * with a JSON query in searchString and shows a loading popup until the first Navigated event
 * closes it. The Navigating and Navigated handlers pick the title and filter icon from URL
 * fragments, and open the native detail page for serial-number links. The filter popup rewrites
 * searchString, loads "/search" and raises requireNavi, which the 33 ms timer started in
 * OnAppearing consumes. Back requests reach OnPageClosing through AppShell.PageClosing, which
 * CanGoBack answers by asking the web page for its name.
 */
using Newtonsoft.Json;
using System;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.Diagnostics;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Consts;
using System.Collections.Generic;
using System.Linq;
using QuadaFen.Resources;
using Xamarin.Essentials;
using System.Threading;
using System.Threading.Tasks;
using QuadaFen.Controls;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentOverviewPage : ContentPageNoBack
    {
        /// <summary>
        /// Started on each appearance and stopped by the timer's last tick, once pageIsActive is
        /// false.
        /// </summary>
        private readonly Stopwatch stopwatch = new Stopwatch();
        private EquipmentDetailViewModel _viewModel;
        /// <summary>
        /// One debounce timestamp shared by filter taps and serial-number navigations, so a filter
        /// tap just after a detail push within Config.ClickIntervalMs is dropped as well.
        /// </summary>
        private DateTime? lastTapTime;
        /// <summary>
        /// Created once and handed to every filter popup, so earlier selections are shown again the
        /// next time the popup opens.
        /// </summary>
        private EquipmentOverviewFilterViewModel filterViewModel;
        /// <summary>
        /// Depth of the shell navigation stack, taken again on every appearance.
        /// </summary>
        public int CurrentPageLevel { get; set; }
        /// <summary>
        /// JSON query appended to the overview URL; a default is filled on first appearance and
        /// FilterIcon_Clicked replaces it.
        /// </summary>
        public string searchString;
        /// <summary>
        /// True between OnAppearing and OnDisappearing; the timer callback returns it, so the timer
        /// ends on its first tick after the page disappears.
        /// </summary>
        private bool pageIsActive;
        /// <summary>
        /// Raised after a filter is applied; the timer reloads the overview with the new query
        /// within one tick and lowers it.
        /// </summary>
        private bool requireNavi;
        /// <summary>
        /// True from construction until the first Navigated event; while set, OnAppearing shows the
        /// loading popup and loads the first URL.
        /// </summary>
        public bool Init { get; set; }
        public bool InProgress { get; set; }

        /// <summary>
        /// Raises OnPropertyChanged because the page is its own binding context, so the bound title
        /// updates when this changes.
        /// </summary>
        public string PageTitle
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(PageTitle));
            }
        }
        /// <summary>
        /// Set only by EquipmentManagementList_Tapped and never cleared here; once set,
        /// OnPageClosing stops popping the page itself.
        /// </summary>
        private bool listTapped;
        private string _title;

        public EquipmentOverviewPage()
        {
            Logger.o.Info("EquipmentOverviewPage()");
            Init = true;
            InitializeComponent();
            this.filterViewModel = new EquipmentOverviewFilterViewModel();
            // Messages the web page sends through the registered action reach CurrentPage, which
            // reacts to a login page.
            this.EquipmentOverviewPageWebView.RegisterAction(data => CurrentPage(data));
            //append theme change to query, and renew the webview source to refresh the page
            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) =>
            {
                // Takes the URL now shown, so the reload keeps the web page where it is instead of
                // going back to the overview.
                string url = ((UrlWebViewSource)EquipmentOverviewPageWebView.Source).Url;
                this.EquipmentOverviewPageWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(url) };
                this.EquipmentOverviewPageWebView.Reload();

            });
            Shell.SetTabBarIsVisible(this, false);
            this.EquipmentOverviewPageWebView.Navigating += EquipmentOverviewPageWebView_Navigating;
            this.EquipmentOverviewPageWebView.Navigated += EquipmentOverviewPageWebView_Navigated;
            // Binding to the page itself lets the XAML reach PageTitle.
            this.BindingContext = this;
            this.PageTitle = AppResources.EquipmentMapView;
        }

        protected override async void OnAppearing()
        {
            // While set, the shell asks OnPageClosing before popping; OnDisappearing clears it so
            // other pages are not affected.
            AppShell.PageClosing = OnPageClosing;

            base.OnAppearing();
            this.CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
            // The same contains-check guards every place the icon is added, so the Clicked handler
            // is attached only once while the icon is on the toolbar.
            if (!this.ToolbarItems.Contains(this.FilterIcon))
            {
                this.FilterIcon.Clicked += this.FilterIcon_Clicked;
                this.ToolbarItems.Add(this.FilterIcon);
            }
            if (this.Init)
            {
                // The popup stays open until the first Navigated event closes it and clears Init.
                await PopupH5Refreshing.DisplayAsync();
                if (searchString == null)
                {
                    // Default query: shop 1 and empty filter lists, serialized as
                    // {"shopId":1,"machineModelId":[],...}.
                    searchString = JsonConvert.SerializeObject(new { shopId = 1, machineModelId = new List<string>(), machineTypeId = new List<string>(), locationCodeList = new List<string>(), statusList = new List<string>(), totalHourList = new List<string>() });
                }
                Logger.o.Info("SearchString: " + searchString);
                this.EquipmentOverviewPageWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "EquipmentOverview?query=" + searchString) };
                Logger.o.Info("LoadingWebView_Navigated: " + Utility.GetNewUrlv2(Config.BaseH5Url + "EquipmentOverview?query=" + searchString));
                // Android shows the web view here; iOS waits until Navigated has sent the theme
                // script.
                if (Device.RuntimePlatform == Device.Android)
                {
                    this.EquipmentOverviewPageWebView.IsVisible = true;
                }
            }
            this.pageIsActive = true;

            this.stopwatch.Start();
            // Runs on the UI thread about 30 times a second; returning false from the callback
            // ends the timer, which happens once the page is inactive.
            Device.StartTimer(TimeSpan.FromMilliseconds(33), () =>
            {
                // Consumes the flag raised by FilterIcon_Clicked, so the overview is loaded after
                // the "/search" source has been set.
                if (requireNavi)
                {
                    Logger.o.Info("SearchString: " + searchString);
                    this.EquipmentOverviewPageWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/EquipmentOverview?query=" + searchString) };
                    this.EquipmentOverviewPageWebView.IsVisible = true;
                    requireNavi = false;
                }
                if (!this.pageIsActive) { this.stopwatch.Stop(); }
                return this.pageIsActive;
            });
        }

        protected override void OnDisappearing()
        {
            // Clearing the hook and the swipe gesture keeps back handling from reaching this page
            // while it is hidden.
            AppShell.PageClosing = null;
            this.pageIsActive = false;
            IsBackGestureAllowed = false;
            base.OnDisappearing();
        }
        /// <summary>
        /// The shell waits on the given task; a true result cancels its pop. Web history goes
        /// first: if CanGoBack is true the web view steps back. Otherwise the page pops itself when
        /// the stack holds more than two pages and no list tap has popped it already. Example:
        /// stack of 3 on the overview page gives CanGoBack false, so PopAsync runs and true is
        /// returned.
        /// </summary>
        private async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            Logger.o.Info("EquipmentOverviewPageWebView OnPageClosing");

            bool handle = false;
            if (await this.CanGoBack())
            {
                this.EquipmentOverviewPageWebView.GoBack();
                handle = true;
            }
            else
            {
                Logger.o.Info(Shell.Current.Navigation.NavigationStack.Count);
                if (Shell.Current.Navigation.NavigationStack.Count > 2 && !this.listTapped)
                {

                    // The page's own pop is not asked here again; the shell's pop is cancelled.
                    AppShell.PageClosing = null;
                    await Shell.Current.Navigation.PopAsync();
                    handle = true;
                }
            }

            // False lets the shell carry out its own pop.
            shouldCancelWaiter.SetResult(handle);
        }
        /// <summary>
        /// Allows the swipe-back gesture only while the web page has a page of its own to return
        /// to.
        /// </summary>
        private async void EquipmentOverviewPageWebView_LoadingPage(object sender, QuadaFen.Controls.WebViewSaveCookie.WebViewLoadingEventArgs e)
        {
            this.IsBackGestureAllowed = await this.CanGoBack();
        }
        /// <summary>
        /// Asks the web page for its name through currentPage() and reports true only when the
        /// source URL and that name are non-empty, the name is not "EquipmentOverview" and the URL
        /// is not the bare H5 root. Example: name "EquipmentDetail" with an overview URL gives
        /// true. Any exception gives false.
        /// </summary>
        private async Task<bool> CanGoBack()
        {
            try
            {
                var e = (UrlWebViewSource)this.EquipmentOverviewPageWebView.Source;
                var url = e.Url;
                string page = await this.EquipmentOverviewPageWebView.EvaluateJavaScriptAsync("currentPage()");
                Logger.o.Info(page);
                // On iOS the check also pushes the app theme into the page and syncs the filter
                // icon and title with the reported page name.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (Utility.IsAppDarkTheme())
                    {
                        // Not awaited; the theme change is started and the method goes on without
                        // its result.
                        this.EquipmentOverviewPageWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                    }
                    else
                    {
                        this.EquipmentOverviewPageWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                    }

                    if (page == "EquipmentOverview")
                    {
                        if (!this.ToolbarItems.Contains(this.FilterIcon))
                        {
                            this.FilterIcon.Clicked += this.FilterIcon_Clicked;
                            this.ToolbarItems.Add(this.FilterIcon);
                        }
                        this.PageTitle = AppResources.EquipmentOverview;
                    }
                    else
                    {
                        // Detaching the handler before clearing keeps a later re-add from
                        // attaching it twice.
                        this.FilterIcon.Clicked -= this.FilterIcon_Clicked;
                        this.ToolbarItems.Clear();
                    }
                }  

                if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(page) && page != "EquipmentOverview"  && url != Config.BaseH5Url + "/")
                {

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        private async void EquipmentOverviewPageWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            Logger.o.Info("EquipmentOverviewPageWebView_Navigating: " + e.Url);

            // Map links open in the system handler through Launcher and the web view does not
            // follow them; the title checks below still run for them.
            if (e.Url.Contains("api.map.baidu.com") || e.Url.Contains("uri.amap.com") || e.Url.Contains("apis.map.qq.com"))
            {
                e.Cancel = true;
                await Launcher.OpenAsync(e.Url);
            }
            // Checked in this order, so a URL holding both "Trajectory" and "EquipmentOverview"
            // gets the trajectory title and no filter icon. Any URL matching none of them shows
            // the filter icon and the map title.
            if (e.Url.Contains("Trajectory"))
            {
                this.FilterIcon.Clicked -= this.FilterIcon_Clicked;
                this.ToolbarItems.Clear();
                this.PageTitle = AppResources.DrivingTrajectory;
            }
            else if (e.Url.Contains("EquipmentOverview"))
            {
                if (!this.ToolbarItems.Contains(this.FilterIcon))
                {
                    this.FilterIcon.Clicked += this.FilterIcon_Clicked;
                    this.ToolbarItems.Add(this.FilterIcon);
                }
                this.PageTitle = AppResources.EquipmentMapView;
            }
            else if (e.Url.Contains("/machine/ebook/"))
            {
                this.FilterIcon.Clicked -= this.FilterIcon_Clicked;
                this.ToolbarItems.Clear();
                this.PageTitle = AppResources.MachineEBook;
            }
            else if (e.Url.Contains("ServiceManual"))
            {
                this.FilterIcon.Clicked -= this.FilterIcon_Clicked;
                this.ToolbarItems.Clear();
                this.PageTitle = AppResources.ServiceManual;
            }
            else
            {
                if (!this.ToolbarItems.Contains(this.FilterIcon))
                {
                    this.FilterIcon.Clicked += this.FilterIcon_Clicked;
                    this.ToolbarItems.Add(this.FilterIcon);
                }
                this.PageTitle = AppResources.EquipmentMapView;
            }

            // Only iOS opens the detail page while navigating; Navigated handles the same URLs on
            // every platform, and the shared debounce drops the second push when both fire within
            // the interval.
            if (e.Url.Contains("SerialNumber") && Device.RuntimePlatform == Device.iOS)
            {
                Logger.o.Info("Current Page is EquipmentDetail");
                int index = e.Url.IndexOf("SerialNumber=");
                if (index != -1)
                {
                    // Takes everything after "SerialNumber=", so "...SerialNumber=ABC&x=1" yields
                    // "ABC&x=1".
                    string serialNumber = e.Url.Substring(index + "SerialNumber=".Length);

                    //ignore double tap
                    if (lastTapTime != null)
                    {
                        // Drops the navigation when the last one was less than
                        // Config.ClickIntervalMs ago.
                        if (((DateTime)this.lastTapTime).AddMilliseconds(Config.ClickIntervalMs) > DateTime.Now)
                        {
                            return;
                        }
                    }
                    this.lastTapTime = DateTime.Now;

                    await Shell.Current.Navigation.PushAsync(new EquipmentDetailTabbedPage(serialNumber));
                    
                    // Resets the web view to the overview with the current query, so going back
                    // from the detail page shows the list and not the detail URL.
                    this.EquipmentOverviewPageWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/EquipmentOverview?query=" + searchString) };
                    this.EquipmentOverviewPageWebView.IsVisible = true;
                }
            }

        }

        private async void EquipmentOverviewPageWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Logger.o.Info("EquipmentOverviewPageWebView_Navigated: " + e.Url);
            // The page name is only logged here; the branches below go by the URL alone.
            var pages = await this.EquipmentOverviewPageWebView.EvaluateJavaScriptAsync("currentPage()");
            Logger.o.Info(pages + " Navigated");
            if (e.Url != null && e.Url.Contains("Trajectory"))
            {
                this.FilterIcon.Clicked -= this.FilterIcon_Clicked;
                this.ToolbarItems.Clear();
                this.PageTitle = AppResources.DrivingTrajectory;
            }
            else if (e.Url != null && e.Url.Contains("EquipmentOverview"))
            {
                if (!this.ToolbarItems.Contains(this.FilterIcon))
                {
                    this.FilterIcon.Clicked += this.FilterIcon_Clicked;
                    this.ToolbarItems.Add(this.FilterIcon);
                }
                this.PageTitle = AppResources.EquipmentMapView;
            }
            else if (e.Url != null && e.Url.Contains("/machine/ebook/"))
            {
                this.FilterIcon.Clicked -= this.FilterIcon_Clicked;
                this.ToolbarItems.Clear();
                this.PageTitle = AppResources.MachineEBook;
            }
            else if (e.Url != null && e.Url.Contains("ServiceManual"))
            {
                this.FilterIcon.Clicked -= this.FilterIcon_Clicked;
                this.ToolbarItems.Clear();
                this.PageTitle = AppResources.ServiceManual;
            }
            else
            {
                if (!this.ToolbarItems.Contains(this.FilterIcon))
                {
                    this.FilterIcon.Clicked += this.FilterIcon_Clicked;
                    this.ToolbarItems.Add(this.FilterIcon);
                }
                this.PageTitle = AppResources.EquipmentMapView;
            }

            // Same serial-number handling as in Navigating, here on all platforms and guarded
            // against a null URL.
            if (e.Url != null && e.Url.Contains("SerialNumber") )
            {
                Logger.o.Info("Current Page is EquipmentDetail");
                int index = e.Url.IndexOf("SerialNumber=");
                if (index != -1)
                {
                    string serialNumber = e.Url.Substring(index + "SerialNumber=".Length);

                    //ignore double tap
                    if (lastTapTime != null)
                    {
                        if (((DateTime)this.lastTapTime).AddMilliseconds(Config.ClickIntervalMs) > DateTime.Now)
                        {
                            return;
                        }
                    }
                    this.lastTapTime = DateTime.Now;

                    await Shell.Current.Navigation.PushAsync(new EquipmentDetailTabbedPage(serialNumber));
                    this.EquipmentOverviewPageWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/EquipmentOverview?query=" + searchString) };
                    this.EquipmentOverviewPageWebView.IsVisible = true;
                }
            }

            // Any URL containing "search", including the "/search" set by the filter, reloads the
            // overview with the current query.
            if (e.Url != null && e.Url.Contains("search"))
            {
                Logger.o.Info("SearchString: " + searchString);
                this.EquipmentOverviewPageWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/EquipmentOverview?query=" + searchString) };
                this.EquipmentOverviewPageWebView.IsVisible = true;
            }

            // The first completed navigation ends the loading popup started in OnAppearing.
            if (this.Init)
            {
                await PopupH5Refreshing.Close();
                this.Init = false;
            }
            // An empty URL hides the web view; the bare root URL leaves visibility unchanged.
            if (!string.IsNullOrEmpty(e.Url))
            {
                if (e.Url != Config.BaseH5Url + "/")
                {
                    // After a login URL, cookies are saved for both the platform store and the web
                    // view before the overview is loaded again.
                    if (Utility.IsLogin(e.Url))
                    {
                        //for android database to accept cookies.
                        DependencyService.Get<IHybridCookieSaver>().SaveHttpCookies();
                        this.EquipmentOverviewPageWebView.SaveCookie();
                        //wait a while for webview to load the css.
                        await Task.Delay(2000);

                        // Loads the overview after the 2 s wait. The wait does not block the
                        // calling thread.
                        this.EquipmentOverviewPageWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "EquipmentOverview?query=" + searchString) };

                        Logger.o.Info("LoadingWebView_Navigated" + Utility.GetNewUrlv2(Config.BaseH5Url + this.EquipmentOverviewPageWebView + "?query=" + searchString));
                    }
                    else
                    {
                        try
                        {
                            // Every other page gets the current app theme pushed through
                            // jsChangeAppTheme.
                            if (Utility.IsAppDarkTheme())
                            {
                                this.EquipmentOverviewPageWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                            }
                            else
                            {
                                this.EquipmentOverviewPageWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.o.Error(ex.StackTrace);
                        }
                        

                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            this.EquipmentOverviewPageWebView.IsVisible = true;
                        }
                    }
                }
            }
            else
            {
                this.EquipmentOverviewPageWebView.IsVisible = false;
            }
        }
        /// <summary>
        /// Called through the action registered in the constructor. Only "login" with a known user
        /// login name triggers a reload, to the base URL with "/#" removed plus H5LoadingQuery with
        /// {loginName} replaced. Example: a base ending in "/h5/#" becomes ".../h5" followed by the
        /// query.
        /// </summary>
        private void CurrentPage(string currentPage)
        {
            Logger.o.Info("EquipmentOverviewPageWebView_CurrentPage");

            if (currentPage == "login" && !string.IsNullOrEmpty(AuthService.I.UserProfile.UserLoginName))
            {
                Logger.o.Info("EquipmentOverviewPageWebView_Navigated.CurrentPage.LoginPage");

                string loginfo = Config.H5LoadingQuery.Replace("{loginName}", AuthService.I.UserProfile.UserLoginName);

                // On Android the source is set through the main thread; on other platforms it is
                // set directly.
                if (Device.RuntimePlatform == Device.Android) Device.BeginInvokeOnMainThread(() => {
                    this.EquipmentOverviewPageWebView.Source = new UrlWebViewSource { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };
                });
                else this.EquipmentOverviewPageWebView.Source = new UrlWebViewSource { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };
            }

        }
        /// <summary>
        /// Sets listTapped before popping, so OnPageClosing, if asked during this pop, does not pop
        /// the page a second time.
        /// </summary>
        private async void EquipmentManagementList_Tapped(object sender, EventArgs e)
        {
            await this.EquipmentOverviewPageWebView.EvaluateJavaScriptAsync("currentPage('light',['1','2'])");
            Logger.o.Info("EquipmentManagementPage EquipmentManagementList_Tapped");

            this.listTapped = true;
            await Navigation.PopAsync();
        }
        /// <summary>
        /// Debounced like serial-number links. A confirmed popup picks the filter icon, rebuilds
        /// searchString from the view model and starts the reload through "/search" and
        /// requireNavi.
        /// </summary>
        private async void FilterIcon_Clicked(object sender, EventArgs e)
        {
            if (lastTapTime != null)
            {
                if (((DateTime)this.lastTapTime).AddMilliseconds(Config.ClickIntervalMs) > DateTime.Now)
                {
                    return;
                }
            }
            this.lastTapTime = DateTime.Now;

            if (await EquipmentOverviewFilterPage.DisplayAsync(this.filterViewModel))
            {
                Logger.o.Info("EquipmentListPageFilter" + filterViewModel.DealerName + "id:" + filterViewModel.MachineModelId
                    + "type:" + filterViewModel.MachineType + "totalhourmax:" + filterViewModel.TotalHoursMax.ToString()
                    + "total hour min:" + filterViewModel.TotalHoursMin.ToString()
                    + "eqstatus:" + filterViewModel.EquipmentStatus
               + "location:" + filterViewModel.LocationName);

                // The plain icon is shown only when every field is empty or zero; Status and
                // EquipmentBoundStatus are compared with "", so a null in either counts as a set
                // filter.
                if (string.IsNullOrEmpty(filterViewModel.DealerName) && string.IsNullOrEmpty(filterViewModel.MachineModelName) &&
                string.IsNullOrEmpty(filterViewModel.MachineType) && filterViewModel.TotalHoursMax == 0 && filterViewModel.TotalHoursMin == 0 &&
                    filterViewModel.Status == "" && filterViewModel.EquipmentBoundStatus == "" && string.IsNullOrEmpty(filterViewModel.LocationName) &&
                    string.IsNullOrEmpty(filterViewModel.WarrantyStartDate) && string.IsNullOrEmpty(filterViewModel.WarrantyEndDate))
                {
                    this.FilterIcon.IconImageSource = "toolbar_filter0";
                }
                else
                {
                    this.FilterIcon.IconImageSource = "toolbar_filter1";
                }

                // Stays empty; location goes out as provinceCode and cityCode, both set to
                // LocationCode.
                List<string> locationCodeList = new List<string>();

                //machine model list
                List<string> machineModelIdList;
                // Comma-separated ids become the list with no trimming: "3,7" gives ["3","7"] and
                // "3, 7" gives ["3"," 7"].
                if (this.filterViewModel.MachineModelId != null  && this.filterViewModel.MachineModelId.Length > 0)
                {
                    machineModelIdList = this.filterViewModel.MachineModelId.Split(',').ToList();
                }
                else
                {
                    machineModelIdList = new List<string>();
                }

                List<string> machineModelNameList = new List<string>();
                if (this.filterViewModel.MachineModelName != null && this.filterViewModel.MachineModelName.Length > 0)
                {
                    machineModelNameList = this.filterViewModel.MachineModelName.Split(',').ToList();
                }
                var format = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " +
                    System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
                string warrantyStartDate = null;
                string warrantyEndDate = null;
                // The text must match the current culture's short date plus long time pattern
                // exactly. Otherwise ParseExact throws. The result is reduced to yyyy-MM-dd for
                // the query. A null or empty field leaves the value null.
                if (!string.IsNullOrEmpty(this.filterViewModel.WarrantyStartDate)) warrantyStartDate = DateTime.ParseExact(this.filterViewModel.WarrantyStartDate, format, null).ToString("yyyy-MM-dd");
                if (!string.IsNullOrEmpty(this.filterViewModel.WarrantyEndDate)) warrantyEndDate = DateTime.ParseExact(this.filterViewModel.WarrantyEndDate, format, null).ToString("yyyy-MM-dd");
                //total hour
                string totalHourMin = null;
                string totalHourMax = null;
                // Both bounds are sent when either is non-zero: min 0 and max 500 give "0" and
                // "500"; both zero leave both null.
                if (this.filterViewModel.TotalHoursMin != 0 || this.filterViewModel.TotalHoursMax != 0)
                {
                    totalHourMin = this.filterViewModel.TotalHoursMin.ToString();
                    totalHourMax = this.filterViewModel.TotalHoursMax.ToString();
                }
                // The anonymous type's property names become the JSON keys the overview page
                // reads.
                this.searchString = JsonConvert.SerializeObject(new
                {
                    shopId = 1,
                    machineModelNameList = machineModelNameList,
                    machineTypeIdList = this.filterViewModel.MachineTypes,
                    machineModelIdList = machineModelIdList,
                    locationCodeList = locationCodeList,
                    totalHourMin = totalHourMin,
                    totalHourMax = totalHourMax,
                    equipmentStatus = this.filterViewModel.Status,
                    equipmentBoardStatus = this.filterViewModel.EquipmentBoundStatus,
                    equipmentStartDate = warrantyStartDate,
                    equipmentEndDate = warrantyEndDate,
                    provinceCode = this.filterViewModel.LocationCode,
                    cityCode = this.filterViewModel.LocationCode
                });
                Logger.o.Info(this.searchString);
                // Loads "/search" first; requireNavi then has the timer load the overview with the
                // new searchString.
                this.EquipmentOverviewPageWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrl(Config.BaseH5Url + "/search") };
                requireNavi = true;
            }
        }
    }
}
