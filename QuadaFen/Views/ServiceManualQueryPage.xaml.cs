/*
 * Shows a service manual web page for one machine model and serial number in a web view, and links
 * that page to native back navigation, the toolbar and file downloads. The constructor puts the
 * model and serial into the view model and registers CurrentPage as the callback for messages sent
 * by the page. OnAppearing loads the start URL only while Init is true, and the first Navigated
 * event closes the loading popup and clears Init. When a login URL is seen, cookies are saved and
 * the manual URL is loaded again. Shell back requests go to OnPageClosing, which asks CanGoBack
 * whether the web view should step back instead of the page closing, and InProgress keeps
 * downloads from overlapping.
 */
using Rg.Plugins.Popup.Services;
using QuadaFen.Consts;
using QuadaFen.Controls;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceManualQueryPage : ContentPageNoBack
    {
        /// <summary>
        /// Keeps a reference to the toolbar item declared in the markup so it can be added back
        /// after ToolbarItems.Clear removes it from the page.
        /// </summary>
        private ToolbarItem Download { get; set; }

        private ServiceManualViewModel _viewModel;

        /// <summary>
        /// Set to the shell navigation stack depth each time the page appears.
        /// </summary>
        public int CurrentPageLevel { get; set; }

        /// <summary>
        /// True from construction until the first Navigated event, so the start URL is loaded on
        /// the first appearance only and not when returning from a pushed player or preview page.
        /// </summary>
        public bool Init { get; set; }

        /// <summary>
        /// Set while a download runs; DownloadManualToobar_Clicked checks it so a second tap shows
        /// a toast instead of starting another download.
        /// </summary>
        public bool InProgress { get; set; }

        #region Constructors

        public ServiceManualQueryPage(string machineModel, string serialNumber)
        {
            Init = true;
            Logger.o.Info("ServiceManualQueryWebView()");

            InitializeComponent();

            Download = DownloadManualToobar;
            // The page starts with no toolbar items and no click handler. The handler is attached
            // only together with adding the item, and detached whenever the items are cleared, so
            // at most one subscription exists at a time.
            Download.Clicked -= DownloadManualToobar_Clicked;
            ToolbarItems.Clear();

            // The web view calls this action with a string from the page script, and CurrentPage
            // decides what native action to take.
            ServiceManualQueryWebView.RegisterAction(data => CurrentPage(data));

            BindingContext = _viewModel = new ServiceManualViewModel();
            _viewModel.MachineModel = machineModel;
            _viewModel.SerialNumber = serialNumber;
            _viewModel.Download.Type = DownloadOptions.OtherApps;

            // On a theme change the current address is rebuilt through Utility.GetNewUrl and
            // reloaded, so the page picks up the new theme; the cast expects the source to be a
            // UrlWebViewSource.
            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", sender =>
            {
                var url = ((UrlWebViewSource)ServiceManualQueryWebView.Source).Url;
                ServiceManualQueryWebView.Source = new UrlWebViewSource() { Url = Utility.GetNewUrl(url) };
                ServiceManualQueryWebView.Reload();
            }, null);

            Shell.SetTabBarIsVisible(this, false);
        }
        #endregion

        #region Overriden Methods

        protected override async void OnAppearing()
        {
            // Pointing AppShell.PageClosing at this page only while it is visible lets the shell
            // ask it before closing; OnDisappearing sets it back to null so other pages are not
            // affected.
            AppShell.PageClosing = OnPageClosing;
            base.OnAppearing();
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;

                if (Init)
                {
                    await PopupH5Refreshing.DisplayAsync();
                    // Fills the query placeholders by plain text replacement, for example model
                    // "M1" and serial "S2" give "?SelectMachine=M1&SelectSerialnumber=S2",
                    // appended to the base H5 address plus "/main/ServiceManual".
                    var H5SourceUrl = "?SelectMachine={machineModel}&SelectSerialnumber={serialNumber}".Replace("{machineModel}", _viewModel.MachineModel).Replace("{serialNumber}", _viewModel.SerialNumber);
                    ServiceManualQueryWebView.Source = new UrlWebViewSource() { Url = Utility.GetNewUrl(Config.BaseH5Url + "/main/ServiceManual" + H5SourceUrl) };
                    Logger.o.Info("LoadingWebView_Navigated" + Utility.GetNewUrl(Config.BaseH5Url + "/main/ServiceManual" + H5SourceUrl));

                    // Android shows the web view as soon as the source is set, while iOS waits
                    // until Navigated reaches a page that is not a login page.
                    if (Device.RuntimePlatform == "Android")
                    {
                        ServiceManualQueryWebView.IsVisible = true;
                    }
                }
        }

        protected override void OnDisappearing()
        {
            AppShell.PageClosing = null;
            // Turned off while the page is hidden; the LoadingPage handler turns it on again from
            // CanGoBack.
            IsBackGestureAllowed = false;
            base.OnDisappearing();
        }
        #endregion

        #region Events

        /// <summary>
        /// Completes the shell's waiter with true after stepping the web view back, which tells the
        /// shell to cancel closing the page; false lets the page close. CanGoBack catches its own
        /// errors, so SetResult is always reached.
        /// </summary>
        private async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            Logger.o.Info("ServiceManualQueryWebViewWebView OnPageClosing");
            bool result = false;

            if (await CanGoBack())
            {
                ServiceManualQueryWebView.GoBack();
                result = true;
            }
            shouldCancelWaiter.SetResult(result);
        }

        private async void ServiceManualQueryWebView_LoadingPage(object sender, Controls.WebViewSaveCookie.WebViewLoadingEventArgs e)
        {
            // Recomputed on every page load, so the swipe back gesture is allowed only while the
            // web content has a page to return to.
            IsBackGestureAllowed = await CanGoBack();
        }

        /// <summary>
        /// Returns true only when the source URL is set, the script reports a page name, that name
        /// is not "list", and the URL is not the bare base address. For example "info" on the
        /// manual URL gives true and "list" gives false. Any exception is logged and gives false.
        /// </summary>
        private async Task<bool> CanGoBack()
        {
            try
            {
                // A file downloaded for other apps is deleted as soon as the user moves back; a
                // file kept in internal storage is left in place.
                if (!string.IsNullOrEmpty(_viewModel.Download.Path) && _viewModel.Download.Type == DownloadOptions.OtherApps)
                {
                    Utility.RemovePDF(_viewModel.Download.Path);
                    _viewModel.Download.Path = string.Empty;
                }

                var xx = ServiceManualQueryWebView.Source;
                var url = ((UrlWebViewSource)xx).Url;
                // Asks the page script which view it shows; the answer drives both the return
                // value and, on iOS, the toolbar.
                var currentPage = await ServiceManualQueryWebView.EvaluateJavaScriptAsync("currentPage()");
                if (Device.RuntimePlatform == "iOS")
                {
                    if (Utility.IsAppDarkTheme())
                    {
                        // The theme call is not awaited, so the result is computed without waiting
                        // for it.
                        ServiceManualQueryWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                    }
                    else
                    {
                        ServiceManualQueryWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                    }

                    // On iOS the download button is shown for the "info" view and removed for
                    // every other view.
                    if (currentPage == "info")
                    {
                        if (!ToolbarItems.Contains(Download))
                        {
                            Download.Clicked += DownloadManualToobar_Clicked;
                            ToolbarItems.Add(Download);
                        }
                    }
                    else
                    {
                        Download.Clicked -= DownloadManualToobar_Clicked;
                        ToolbarItems.Clear();
                    }
                }

                return !string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(currentPage) && currentPage != "list" && url != Config.BaseH5Url + "/";
            }
            catch (Exception ex)
            {
                Logger.o.Error(ex.StackTrace);
                return false;
            }
        }

        private async void ServiceManualQueryWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Logger.o.Info("ServiceManualQueryWebView_Navigated");
            if (Init)
            {
                // The loading popup opened in OnAppearing is closed on the first navigation only,
                // and Init is then cleared.
                await PopupH5Refreshing.Close();

                Init = false;
            }

            if (!string.IsNullOrEmpty(e.Url))
            {
                // Navigations to the bare base address are ignored; an empty URL hides the web
                // view instead.
                if (e.Url != Config.BaseH5Url + "/")
                {
                    if (Utility.IsLogin(e.Url))
                    {
                        // Cookies are saved both through the platform cookie service and in the
                        // web view, so the manual page that is loaded next is sent with the login
                        // session.
                        DependencyService.Get<IHybridCookieSaver>().SaveHttpCookies();

                        ServiceManualQueryWebView.SaveCookie();

                        // 創建一個比較長的時間給h5跑跳轉動作
                        await Task.Delay(2000);

                        // Loads the same manual URL as OnAppearing, built from the model and
                        // serial kept in the view model.
                        var H5SourceUrl = "?SelectMachine={machineModel}&SelectSerialnumber={serialNumber}".Replace("{machineModel}", _viewModel.MachineModel).Replace("{serialNumber}", _viewModel.SerialNumber);
                        ServiceManualQueryWebView.Source = new UrlWebViewSource() { Url = Utility.GetNewUrl(Config.BaseH5Url + "/main/ServiceManual" + H5SourceUrl) };
                        Logger.o.Info("LoadingWebView_Navigated" + Utility.GetNewUrl(Config.BaseH5Url + "/main/ServiceManual" + H5SourceUrl));
                    }
                    else
                    {
                        try
                        {
                            // Sends the app theme to every page loaded after login; a script
                            // failure is only logged so the toolbar update below still runs.
                            if (Utility.IsAppDarkTheme())
                            {
                                ServiceManualQueryWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                            }
                            else
                            {
                                ServiceManualQueryWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.o.Error(ex.StackTrace);
                        }

                        // On this path the download button appears only for detail page URLs and
                        // is removed for all others.
                        if (e.Url.Contains("ServiceManual/ServiceManualDetail"))
                        {
                            if (!ToolbarItems.Contains(Download))
                            {
                                Download.Clicked += DownloadManualToobar_Clicked;
                                ToolbarItems.Add(Download);
                            }
                        }
                        else
                        {
                            Download.Clicked -= DownloadManualToobar_Clicked;
                            ToolbarItems.Clear();
                        }

                        if(Device.RuntimePlatform == "iOS")
                        {
                            ServiceManualQueryWebView.IsVisible = true;
                        }
                    }
                }
            }
            else
            {
                ServiceManualQueryWebView.IsVisible = false;
            }
        }

        /// <summary>
        /// Opens the Android media player page with a fixed video address.
        /// </summary>
        private async void VideoPlayer_Tapped(object sender, EventArgs e)
        {
            await Shell.Current.Navigation.PushAsync(new ServiceManualMediaAndroidPlayerPage("https://sec.ch9.ms/ch9/5d93/a1eab4bf-3288-4faf-81c4-294402a85d93/XamarinShow_mid.mp4"));
        }

        /// <summary>
        /// Handles strings sent by the page script: "login" loads the login address, a query
        /// containing contentID and language opens the PDF preview, and any other value is handled
        /// as the list view or as a media URL, depending on the platform.
        /// </summary>
        private async void CurrentPage(string currentPage)
        {
            if (currentPage == "login")
            {
                // With no login name there is nothing to fill into the login query, so the message
                // is ignored.
                if (string.IsNullOrEmpty(AuthService.I.UserProfile.UserLoginName))
                    return;

                // Config.H5LoadingQuery holds a {loginName} placeholder; the base address is used
                // with "/#" removed before the query is appended.
                var loginfo = Config.H5LoadingQuery.Replace("{loginName}", AuthService.I.UserProfile.UserLoginName);
                if (Device.RuntimePlatform == "Android")
                {
                    // On Android the source is set through the main thread dispatcher; on other
                    // platforms it is set directly.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ServiceManualQueryWebView.Source = new UrlWebViewSource() { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };
                    });
                }
                else
                {
                    ServiceManualQueryWebView.Source = new UrlWebViewSource() { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };
                }
            }
            else if (currentPage.Contains("contentID=") && currentPage.Contains("language="))
            {
                if (!string.IsNullOrEmpty(currentPage))
                {
                    // Expects contentID first and language second, for example
                    // "contentID=42&language=en" gives contentID 42 and language "en"; an empty
                    // contentID value leaves it at 0.
                    var arr = currentPage.Split('&');
                    long contentID = 0;
                    var contentIDD = arr[0].Split('=')[1];
                    if (!string.IsNullOrEmpty(contentIDD))
                    {
                        contentID = long.Parse(contentIDD);
                    }
                    var language = arr[1].Split('=')[1];

                    // The login name and CWSID, joined by a comma, are passed to the detail URL as
                    // the cert parameter.
                    var cert = AuthService.I.UserProfile.UserLoginName + "," + AuthService.I.UserProfile.CWSID;

                    var url = Config.BaseH5Url + "/ServiceManual/ServiceManualDetail?" + currentPage + "&cert=" + cert;

                    if (Device.RuntimePlatform == "Android")
                    {
                        // A one-shot 200 ms timer (returning false stops it) followed by a main
                        // thread dispatch delays the push on Android.
                        Device.StartTimer(new TimeSpan(0, 0, 0, 0, 200), () =>
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                            await Shell.Current.Navigation.PushAsync(new ServiceManualPdfPreviewPage(url, contentID, language));
                            });

                            return false;
                        });
                    }
                    else
                    {
                        await Shell.Current.Navigation.PushAsync(new ServiceManualPdfPreviewPage(url, contentID, language));
                    }
                }
                else
                {
                    Logger.o.Info("ServiceManualQueryPage CurrentPage Pdf Preview Parameter empty.");
                }
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                // On iOS the "list" message shows the download button; any other message removes
                // it and is handled as a media address.
                if (currentPage == "list")
                {
                    if (!ToolbarItems.Contains(Download))
                    {
                        Download.Clicked += DownloadManualToobar_Clicked;
                        ToolbarItems.Add(Download);
                    }
                }
                else
                {
                    Download.Clicked -= DownloadManualToobar_Clicked;
                    ToolbarItems.Clear();

                    // Any value containing "http", in any letter case, is treated as a media URL;
                    // anything else shows the video play tip.
                    if (!string.IsNullOrEmpty(currentPage) && currentPage.ToLower().Contains("http"))
                    {
                        await Shell.Current.Navigation.PushAsync(new ServiceManualMediaIOSPlayerPage((currentPage)));
                    }
                    else
                    {
                        await PopupToast.Display(AppResources.VideoPlayTips);
                    }
                }
            }
            else
            {
                // On platforms other than iOS, a media URL opens the Android player after the same
                // 200 ms timer and main thread dispatch.
                if (!string.IsNullOrEmpty(currentPage) && currentPage.ToLower().Contains("http"))
                {
                    Device.StartTimer(new TimeSpan(0, 0, 0, 0, 200), () =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                        await Shell.Current.Navigation.PushAsync(new ServiceManualMediaAndroidPlayerPage(currentPage));
                        });

                        return false;
                    });
                }
                else
                {
                    await PopupToast.Display(AppResources.VideoPlayTips);
                }
            }
        }

        private async void DownloadManualToobar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!InProgress)
                {
                    Logger.o.Info("ServiceManualQueryPage DownloadManualToobar_Clicked");
                    // The page script returns the current manual selection as JSON, which is read
                    // into a ServiceManual with contentID and language fields.
                    string query = await ServiceManualQueryWebView.EvaluateJavaScriptAsync("jsGetQueryParam()");
                    if (!string.IsNullOrEmpty(query))
                    {
                        // Checked again after the script call, because another tap may have
                        // started a download during that await.
                        if (!InProgress)
                        {
                            InProgress = true;

                            var value = Newtonsoft.Json.JsonConvert.DeserializeObject<ServiceManual>(query);
                            // An empty contentID becomes 0; a non-numeric one makes long.Parse
                            // throw, which the catch below handles.
                            if (string.IsNullOrEmpty(value.contentID))
                            {
                                _viewModel.Download.ContentID = 0;
                            }
                            else
                            {
                                _viewModel.Download.ContentID = long.Parse(value.contentID);
                            }
                            _viewModel.Download.Language = value.language;

                            // iOS always downloads for other apps; other platforms let the user
                            // choose the storage.
                            if (Device.RuntimePlatform == "iOS")
                            {
                                _viewModel.Download.Type = DownloadOptions.OtherApps;
                                await _viewModel.OnDownloadCommand();
                            }
                            else
                            {
                                var actionSheetStr = new String[] { AppResources.InternalStorage, AppResources.ExternalStorage };
                                // Cancel or a dismissed sheet matches neither option, so nothing
                                // is downloaded and InProgress is still reset below.
                                var action = await DisplayActionSheet(AppResources.DownloadOptions, AppResources.Cancel, null, actionSheetStr);
                                // The internal storage option keeps the file (Type 1); the external
                                // option takes the Type 0 download. Cancel downloads nothing.
                                if (action == AppResources.InternalStorage)
                                {
                                    _viewModel.Download.Type = DownloadOptions.InternalStorage;
                                    await _viewModel.OnInternalStorageCommand();
                                }
                                else if (action == AppResources.ExternalStorage)
                                {
                                    _viewModel.Download.Type = DownloadOptions.OtherApps;
                                    await _viewModel.OnDownloadCommand();
                                }
                            }
                            // Reset after the chosen command finishes, so taps made meanwhile get
                            // the in-progress toast.
                            InProgress = false;
                        }
                    }
                    else
                    {
                        await PopupToast.Display(AppResources.ServiceManualQueryPageTips);
                        InProgress = false;
                    }
                }
                else
                {
                    await PopupToast.Display(AppResources.DownloadInProgress);
                }
            }
            catch (Exception ex)
            {
                // After any failure the type goes back to OtherApps and InProgress is cleared, so
                // the next tap can try again; only the exception message is logged.
                _viewModel.Download.Type = DownloadOptions.OtherApps;
                InProgress = false;
                Logger.o.Info("DownloadPdfToobar_Clicked:" + ex.Message);
            }
        }

        #endregion
    }
}
