/*
 * Hosts the machine e-book lookup web page in a WebView and keeps the native page in step with it.
 * Loading starts on the filter screen, and after a login URL saves cookies the filter screen is
 * loaded again. The hosted script reports its screen through a registered action and answers
 * currentPage(); these answers and navigation events decide whether the download toolbar item is
 * shown and whether back moves the WebView back instead of closing the page. The download handler
 * reads query data from the script into the shared EBookViewModel and starts a download, guarded
 * by InProgress.
 */
using Newtonsoft.Json;
using QuadaFen.Consts;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using System;
using System.Threading.Tasks;
using Utility = QuadaFen.Util.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MachineEBookQueryPage
    {

        /// <summary>
        /// Set from the Shell navigation stack depth each time the page appears.
        /// </summary>
        public int CurrentPageLevel { get; set; }
        private ToolbarItem Download { get; set; }
        public bool InProgress { get; set; }
        /// <summary>
        /// True from construction until the first Navigated event. While it is true, OnAppearing
        /// shows the refreshing popup and loads the filter URL, and Navigated closes that popup.
        /// </summary>
        public bool Init { get; set;}

        /// <summary>
        /// Also the BindingContext. It holds the download type and path that CanGoBack and the
        /// download handler read and change.
        /// </summary>
        EBookViewModel _viewModel;

        public MachineEBookQueryPage()
        {
            Logger.o.Info($"{nameof(MachineEBookQueryWebView)}()");
            this.Init = true;
            InitializeComponent();
           
            
            // Keeps the toolbar item declared in XAML so it can be taken out of ToolbarItems and
            // added back later.
            Download = DownloadPdfToobar;

            // Each place that clears the toolbar also detaches the handler, and each place that
            // adds the item attaches it. That pairing keeps the handler attached at most once, and
            // this detach starts it with the item hidden.
            Download.Clicked -= DownloadPdfToobar_Clicked;

            ToolbarItems.Clear();

            // The hosted script sends its current screen name here, and CurrentPage reacts to
            // "filter" and "login".
            MachineEBookQueryWebView.RegisterAction(data =>
            {
                CurrentPage(data);
            });
           
            this.BindingContext = this._viewModel = new EBookViewModel();

            // This is the default type. CanGoBack deletes a downloaded file only when the type is
            // OtherApps.
            this._viewModel.Download.Type = DownloadOptions.OtherApps;

            // The current URL is passed through Utility.GetNewUrl and reloaded. The cast holds
            // because every Source this page sets is a UrlWebViewSource.
            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) =>
            {
                var url = ((UrlWebViewSource)MachineEBookQueryWebView.Source).Url;
                MachineEBookQueryWebView.Source = new UrlWebViewSource
                {
                    Url = Utility.GetNewUrl(url)
                };
                MachineEBookQueryWebView.Reload();
            });

            Shell.SetTabBarIsVisible(this, false);

        }

        protected override async void OnAppearing()
        {
            // The back-navigation hook is registered only while the page is visible, and
            // OnDisappearing clears it.
            AppShell.PageClosing = OnPageClosing;

            base.OnAppearing();

            this.CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;

            if (this.Init)
            {
                await PopupH5Refreshing.DisplayAsync();

                MachineEBookQueryWebView.Source = new UrlWebViewSource()
                {
                    Url = Utility.GetNewUrl(Config.BaseH5Url + "/machine/ebook/filter")
                };
                // On Android the WebView is shown at once. On iOS it becomes visible in Navigated,
                // once a non-login page has loaded.
                if (Device.RuntimePlatform == "Android")
                {
                    MachineEBookQueryWebView.IsVisible = true;
                }
            }
        }

        protected override void OnDisappearing()
        {
            AppShell.PageClosing = null;
            // Turned off on leaving the page. LoadingPage sets it again from CanGoBack on each
            // page load.
            this.IsBackGestureAllowed = false;

            base.OnDisappearing();
        }

        /// <summary>
        /// Answers AppShell on whether closing should be cancelled. If the WebView can go back, it
        /// steps back one page and answers true; otherwise false lets the page close. The result is
        /// always set, since CanGoBack catches its own exceptions.
        /// </summary>
        private async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            Logger.o.Info($"{nameof(MachineEBookQueryWebView)} OnPageClosing");
            bool shouldCancel = false;
            if (await this.CanGoBack())
            {
                MachineEBookQueryWebView.GoBack();
                shouldCancel = true;
            }

            shouldCancelWaiter.SetResult(shouldCancel);
        }

        /// <summary>
        /// Allows the back gesture only when CanGoBack finds a web page to go back to.
        /// </summary>
        private async void MachineEBookQueryWebView_LoadingPage(object sender, Controls.WebViewSaveCookie.WebViewLoadingEventArgs e)
        {
            this.IsBackGestureAllowed = await this.CanGoBack();
        }

        /// <summary>
        /// Besides giving its answer, it deletes a PDF left by the OtherApps flow and clears its
        /// path. On iOS it also resends the theme and hides the download item on the filter screen.
        /// Any exception is logged and gives false.
        /// </summary>
        private async Task<bool> CanGoBack()
        {
            try
            {

                if (!string.IsNullOrEmpty(_viewModel.Download.Path) && _viewModel.Download.Type == DownloadOptions.OtherApps)
                {
                    Utility.RemovePDF(_viewModel.Download.Path);

                    _viewModel.Download.Path = string.Empty;
                }

                var source = (UrlWebViewSource)MachineEBookQueryWebView.Source;


                var url = source.Url;

                var currentPage = await MachineEBookQueryWebView.EvaluateJavaScriptAsync("currentPage()");

                if (Device.RuntimePlatform == "iOS")
                {
                    if (Utility.IsAppDarkTheme())
                    {
                        MachineEBookQueryWebView.EvaluateJavaScriptAsync($"jsChangeAppTheme('dark')");
                    }
                    else
                    {
                        MachineEBookQueryWebView.EvaluateJavaScriptAsync($"jsChangeAppTheme('light')");
                    }

                    if (currentPage == "filter")
                    {
                        Download.Clicked -= DownloadPdfToobar_Clicked;

                        ToolbarItems.Clear();
                    }
                }
                // The result is true only for a non-empty URL and screen name, a screen other than
                // "filter", and a URL other than the site root. For example, an answer of "filter"
                // gives false, so back closes the page.
                var b = (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(currentPage) && currentPage != "filter" && url != Config.BaseH5Url + "/");

                return b;
            }
            catch (Exception err)
            {
                Logger.o.Error(err.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Closes the start-up popup once, then branches on the URL. A login URL redirects to the
        /// filter screen, other non-root pages set the toolbar and theme, and an empty URL hides
        /// the WebView.
        /// </summary>
        private async void MachineEBookQueryWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Logger.o.Info($"{nameof(MachineEBookQueryWebView)}_Navigated");

            if (this.Init)
            {
                await PopupH5Refreshing.Close();
                this.Init = false;
            }

            if (!string.IsNullOrEmpty(e.Url))
            {
                if (e.Url != Config.BaseH5Url + "/")
                {
                    // For a login URL, cookies are saved through both the platform service and the
                    // WebView before the filter screen is loaded.
                    if (Utility.IsLogin(e.Url))
                    {
                        DependencyService.Get<IHybridCookieSaver>().SaveHttpCookies();
                        MachineEBookQueryWebView.SaveCookie();
                        // Waits two seconds, without blocking the calling thread, between saving
                        // cookies and loading the filter page.
                        await Task.Delay(2000);
                        MachineEBookQueryWebView.Source = new UrlWebViewSource()
                        {
                            Url = Utility.GetNewUrl(Config.BaseH5Url + "/machine/ebook/filter")
                        };

                    }
                    else
                    {
                        // Any page outside the filter path shows the download item if the role
                        // allows it and the item is not already there. The filter page removes it.
                        if (!e.Url.Contains("/machine/ebook/filter"))
                        {
                            if (!ToolbarItems.Contains(Download) && Utility.HasEbookPDFDownLoadViewRole())
                            {
                                Download.Clicked += DownloadPdfToobar_Clicked;

                                ToolbarItems.Add(Download);
                            }
                        }
                        else
                        {
                            Download.Clicked -= DownloadPdfToobar_Clicked;

                            ToolbarItems.Clear();
                        }

                        // The theme script runs after every non-login navigation. The call is not
                        // awaited, so the catch only sees exceptions thrown while starting it.
                        try
                        {
                            if (Utility.IsAppDarkTheme())
                            {
                                MachineEBookQueryWebView.EvaluateJavaScriptAsync($"jsChangeAppTheme('dark')");
                            }
                            else
                            {
                                MachineEBookQueryWebView.EvaluateJavaScriptAsync($"jsChangeAppTheme('light')");
                            }

                        }
                        catch (Exception error)
                        {
                            Logger.o.Error(error.StackTrace);
                        }

                        if (Device.RuntimePlatform == "iOS")
                        {
                            MachineEBookQueryWebView.IsVisible = true;
                        }
                    }
                }
            }
            else
            {
                // A navigation with an empty URL hides the WebView. Navigating shows a
                // connection-error toast for the same case.
                MachineEBookQueryWebView.IsVisible = false;
            }
        }
        /// <summary>
        /// Downloads the PDF for the record shown in the web page. While InProgress is set, a
        /// further click shows a toast instead of starting a second download.
        /// </summary>
        async void DownloadPdfToobar_Clicked(object sender, EventArgs e)
        {
            Logger.o.Info($"{nameof(DownloadPdfToobar_Clicked)}");

            try
            {

                if (!this.InProgress)
                {

                    // The script returns JSON that is deserialized into EBook. Its machineModel
                    // and serialNumber go to the view model before the download command runs.
                    var jsonString = await MachineEBookQueryWebView.EvaluateJavaScriptAsync($"jsGetQueryParam()");

                    var currentPage = await MachineEBookQueryWebView.EvaluateJavaScriptAsync("currentPage()");

                    if (!string.IsNullOrEmpty(jsonString) && currentPage != "filter")
                    {


                        // InProgress is checked again after the two awaited script calls, because
                        // another click can have set it in the meantime.
                        if (!this.InProgress)
                        {
                            this.InProgress = true;

                            var eBook = JsonConvert.DeserializeObject<EBook>(jsonString);

                            this._viewModel.MachineModel = eBook.machineModel;

                            this._viewModel.SerialNumber = eBook.serialNumber;

                            // iOS skips the choice and always uses the OtherApps download. On
                            // other platforms the user picks internal storage or the external
                            // option, which also uses OtherApps.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                this._viewModel.Download.Type = DownloadOptions.OtherApps;

                                await this._viewModel.OnDownloadCommand();
                            }
                            else
                            {
                                var options = new string[] { AppResources.InternalStorage, AppResources.ExternalStorage };

                                var action = await DisplayActionSheet(AppResources.DownloadOptions, AppResources.Cancel, null, options);

                                // The selected item is compared with the localized option labels;
                                // Cancel or dismissing the sheet starts no download.
                                if (action == AppResources.InternalStorage)
                                {
                                    this._viewModel.Download.Type = DownloadOptions.InternalStorage;

                                    await this._viewModel.OnInternalStorageCommand();
                                }
                                else if (action == AppResources.ExternalStorage)
                                {
                                    this._viewModel.Download.Type = DownloadOptions.OtherApps;

                                    await this._viewModel.OnDownloadCommand();
                                }
                            }

                            // Cleared only after the chosen command finishes. If an exception is
                            // thrown, the catch clears it instead.
                            this.InProgress = false;
                        }
                    }
                    // 非対象の場合
                    else
                    {
                        // 情報が見つかりませんでした。
                        await PopupToast.Display(AppResources.MachineEBookQueryPageTips);

                        this.InProgress = false;

                        return;
                    }
                }
                else
                {
                    await PopupToast.Display(AppResources.DownloadInProgress);
                }
            }
            catch (Exception error)
            {

                // On failure the type goes back to its default and the flag is cleared, so a later
                // click can start again. Only the message is logged.
                this._viewModel.Download.Type = DownloadOptions.OtherApps;

                this.InProgress = false;

                Logger.o.Info($"{nameof(DownloadPdfToobar_Clicked)}:" + error.Message);
            }
        }
        /// <summary>
        /// Only empty URLs are handled. The navigation is not cancelled; a connection-error toast
        /// is shown.
        /// </summary>
        private async void MachineEBookQueryWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            //　無効な URL の場合
            if (String.IsNullOrEmpty(e.Url))
            {
                // ネットワーク接続エラーが発生しました。　しばらくしてから再度お試しください。
                await PopupToast.Display(AppResources.DefaultConnectionError);
            }
        }

        /// <summary>
        /// Handles screen names sent by the hosted script. "filter" shows the download item under
        /// the same role check as Navigated, "login" reloads with the login query when a login name
        /// is known, and other names are ignored.
        /// </summary>
        private void CurrentPage(string currentPage)
        {

            if (currentPage == "filter")
            {
                if (!ToolbarItems.Contains(Download) && Utility.HasEbookPDFDownLoadViewRole())
                {
                    Download.Clicked += DownloadPdfToobar_Clicked;

                    ToolbarItems.Add(Download);
                }
            }
            else if (currentPage == "login")
            {
                if (!string.IsNullOrEmpty(AuthService.I.UserProfile.UserLoginName))
                {
                    // The {loginName} placeholder in Config.H5LoadingQuery is replaced with the
                    // user's login name. Every "/#" is removed from the base URL before the query
                    // is appended, so a base ending in "/#" loses that part.
                    string loginfo = Config.H5LoadingQuery.Replace("{loginName}", AuthService.I.UserProfile.UserLoginName);

                    // On Android the source is set inside BeginInvokeOnMainThread, which runs it
                    // on the UI thread. Elsewhere it is set directly.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MachineEBookQueryWebView.Source = new UrlWebViewSource()
                            {
                                Url = Config.BaseH5Url.Replace("/#", "") + loginfo
                            };
                        });
                    }
                    else
                    {
                        MachineEBookQueryWebView.Source = new UrlWebViewSource()
                        {
                            Url = Config.BaseH5Url.Replace("/#", "") + loginfo
                        };
                    }
                }

            }
        }
    }
}
