/*
 * Shows the e-book list for one machine model and serial number in a web view and lets the user
 * download a PDF from it. The constructor hooks up the web page's script callback, the view model
 * and a theme-change reload. OnAppearing loads the list URL while Init is set, and the first
 * Navigated event clears Init. While the page is visible, shell back requests go to OnPageClosing,
 * which steps the web view back unless CanGoBack reports the list page. A reported login page, or
 * a navigation that Utility.IsLogin accepts, leads to a login-loading URL or to saving cookies and
 * reloading the list.
 */
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuadaFen.Consts;
using QuadaFen.Resources;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MachineEBookQueryResultPage : Controls.ContentPageNoBack
    {
        /// <summary>
        /// Holds the model and serial number used to rebuild the list URL, plus the download type
        /// that the toolbar handler sets before each download command.
        /// </summary>
        EBookViewModel _viewModel;
        public int CurrentPageLevel { get; set; }
        /// <summary>
        /// Set while a download runs, so a second tap shows a toast instead of starting another
        /// download. The catch block also resets it.
        /// </summary>
        public bool InProgress { get; set; }
        /// <summary>
        /// True from construction until the first Navigated event. While it is true, every
        /// OnAppearing shows the refresh popup and loads the list again.
        /// </summary>
        public bool Init { get; set; }
        public MachineEBookQueryResultPage(string machineModel, string serialNumber)
        {
            Logger.o.Info("MachineEBookQueryResultPageWebView()");

            Init = true;
            InitializeComponent();

            // The web page calls back with the name of its current page, which CurrentPage uses to
            // detect the login page.
            MachineEBookQueryResultWebView.RegisterAction((data) =>
            {
                CurrentPage(data);
            });
            BindingContext = _viewModel = new EBookViewModel();
            _viewModel.Download.Type = Consts.DownloadOptions.OtherApps;
            _viewModel.MachineModel = machineModel;
            _viewModel.SerialNumber = serialNumber;

            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) =>
            {
                // Reloads the current address through Utility.GetNewUrl so the page picks up the
                // new theme. The cast throws if Source is not a UrlWebViewSource.
                string url = ((UrlWebViewSource)MachineEBookQueryResultWebView.Source).Url;
                MachineEBookQueryResultWebView.Source = new UrlWebViewSource()
                {
                    Url = Utility.GetNewUrl(url)
                };
                MachineEBookQueryResultWebView.Reload();
            });

            Shell.SetTabBarIsVisible(this, false);
        }

        protected override async void OnAppearing()
        {
            // Routes shell back requests to this page until OnDisappearing clears the hook.
            AppShell.PageClosing = OnPageClosing;
            base.OnAppearing();
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;

            if (Init)
            {
                await PopupH5Refreshing.DisplayAsync();
                // With model "A1" and serial "S9" this gives
                // "/machine/ebook/list?machineModel=A1&serialNumber=S9&t=" plus a timestamp. The
                // values go in without URL encoding.
                string link = $"/machine/ebook/list" + "?machineModel={machineModel}&serialNumber={serialNumber}".Replace("{machineModel}", _viewModel.MachineModel).Replace("{serialNumber}", _viewModel.SerialNumber) + "&t=" + Utility.GetTimeStamp();
                MachineEBookQueryResultWebView.Source = new UrlWebViewSource()
                {
                    Url = Utility.GetNewUrl(Config.BaseH5Url + link)
                };
                // Android shows the web view at once. iOS shows it in the Navigated handler, after
                // the theme script runs.
                if (Device.RuntimePlatform == Device.Android)
                {
                    MachineEBookQueryResultWebView.IsVisible = true;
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
        /// Hands the awaiting shell true when the web view stepped back a page, and false when
        /// nothing was done here.
        /// </summary>
        async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)

        {
            Logger.o.Info("MachineEBookQueryResultWebView OnPageClosing");
            bool isCancel = false;
            if (await CanGoBack())
            {
                MachineEBookQueryResultWebView.GoBack();
                isCancel = true;
            }
            shouldCancelWaiter.SetResult(isCancel);
        }


        async void MachineEBookQueryWebView_LoadingPage(object sender, Controls.WebViewSaveCookie.WebViewLoadingEventArgs e)
        {
            // Recomputed on each page load, so the swipe-back gesture only works when the web view
            // itself has a page to return to.
            IsBackGestureAllowed = await CanGoBack();
        }

        async Task<bool> CanGoBack()
        {
            try
            {
                UrlWebViewSource source = MachineEBookQueryResultWebView.Source as UrlWebViewSource;
                string path = source.Url;
                // On iOS the theme script is sent again before the page is queried. It is not
                // awaited.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (Utility.IsAppDarkTheme())
                        MachineEBookQueryResultWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                    else
                        MachineEBookQueryResultWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                }
                string page = await MachineEBookQueryResultWebView.EvaluateJavaScriptAsync("currentPage()");

                // True only for a non-empty URL and page name, a page other than "list", and a URL
                // other than the site root. For example, "detail" gives true and "list" gives
                // false.
                return !string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(page) && page != "list" && path != Config.BaseH5Url + "/";
            }
            catch (Exception ex)
            {
                Logger.o.Error(ex.StackTrace);
                // Any failure, such as a null source or a script error, counts as having nothing
                // to go back to.
                return false;
            }
        }

        async void MachineEBookQueryWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Logger.o.Info("MachineEBookQueryWebView_Navigated");
            // The first completed navigation closes the popup that OnAppearing opened.
            if (Init)
            {
                await PopupH5Refreshing.Close();
                Init = false;
            }
            if (!string.IsNullOrEmpty(e.Url))
            {
                if (e.Url != Config.BaseH5Url + "/")
                {
                    if (Utility.IsLogin(e.Url))
                    {
                        // Saves cookies through the platform saver and then through the web view,
                        // so the reloaded list is requested with the login session.
                        DependencyService.Get<IHybridCookieSaver>().SaveHttpCookies();
                        MachineEBookQueryResultWebView.SaveCookie();
                        // Waits two seconds, without blocking the UI thread, after the cookies are
                        // saved, before the list page is requested again.
                        await Task.Delay(2000);
                        // Rebuilds the same URL as OnAppearing, with a fresh timestamp.
                        string link = $"/machine/ebook/list" + "?machineModel={machineModel}&serialNumber={serialNumber}".Replace("{machineModel}", _viewModel.MachineModel).Replace("{serialNumber}", _viewModel.SerialNumber) + "&t=" + Utility.GetTimeStamp();
                        MachineEBookQueryResultWebView.Source = new UrlWebViewSource()
                        {
                            Url = Utility.GetNewUrl(Config.BaseH5Url + link)
                        };
                    }
                    else
                    {
                        // The theme scripts are not awaited, so this catch only sees exceptions
                        // thrown before the call returns.
                        try
                        {
                            if (Utility.IsAppDarkTheme())
                                MachineEBookQueryResultWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                            else
                                MachineEBookQueryResultWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                        }
                        catch (Exception ex)
                        {
                            Logger.o.Error(ex.StackTrace);
                        }


                        if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS)
                        {
                            MachineEBookQueryResultWebView.IsVisible = true;
                        }
                    }
                }
            }
            else
            {
                // A navigation with an empty URL hides the web view.
                MachineEBookQueryResultWebView.IsVisible = false;
            }
        }

        async void DownloadPdfToobar_Clicked(object sender, System.EventArgs e)
        {

            Logger.o.Info("DownloadPdfToobar_Clicked");
            try
            {
                if (!InProgress)
                {
                    InProgress = true;

                    // iOS always uses the OtherApps download. Other platforms first ask which
                    // storage to use.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        _viewModel.Download.Type = Consts.DownloadOptions.OtherApps;
                        await _viewModel.OnDownloadCommand();
                    }
                    else
                    {
                        var DownloadOptions = new[] { AppResources.InternalStorage, AppResources.ExternalStorage };
                        string ret = await DisplayActionSheet(AppResources.DownloadOptions, AppResources.Cancel, null, DownloadOptions);
                        // Matches the returned label text against the localized option labels;
                        // Cancel or dismissing the sheet starts no download.
                        if (ret == AppResources.InternalStorage)
                        {
                            _viewModel.Download.Type = Consts.DownloadOptions.InternalStorage;
                            await _viewModel.OnInternalStorageCommand();
                        }
                        else if (ret == AppResources.ExternalStorage)
                        {
                            _viewModel.Download.Type = Consts.DownloadOptions.OtherApps;
                            await _viewModel.OnDownloadCommand();
                        }

                    }

                    // This reset is reached only when no exception occurs. The catch block handles
                    // the failure path.
                    InProgress = false;
                }
                else
                {
                    await PopupToast.Display(AppResources.DownloadInProgress, null);
                }
            }
            catch (Exception ex)
            {
                // On failure, restores the default download type and unblocks the button, and only
                // logs the message.
                _viewModel.Download.Type = Consts.DownloadOptions.OtherApps;
                InProgress = false;
                Logger.o.Info("DownloadPdfToobar_Clicked:" + ex.Message);
            }
        }

        private void CurrentPage(string currentPage)
        {
            // Acts only when the web page reports "login" and a user login name is known. Any
            // other page name is ignored.
            if (currentPage == "login" && !string.IsNullOrEmpty(AuthService.I.UserProfile.UserLoginName))
            {
                // Fills the login name into Config.H5LoadingQuery. The base URL has "/#" removed,
                // so a base ending in "x/#" becomes "x" plus the query.
                string loginfo = Config.H5LoadingQuery.Replace("{loginName}", AuthService.I.UserProfile.UserLoginName);
                // Android sets the new source inside Device.BeginInvokeOnMainThread. Other
                // platforms set it directly in the callback.
                if (Device.RuntimePlatform == Device.Android)
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        MachineEBookQueryResultWebView.Source = new UrlWebViewSource()
                        {
                            Url = Config.BaseH5Url.Replace("/#", "") + loginfo
                        };
                    });
                }
                else
                {
                    MachineEBookQueryResultWebView.Source = new UrlWebViewSource()
                    {
                        Url = Config.BaseH5Url.Replace("/#", "") + loginfo
                    };
                }
            }
        }
    }
}
