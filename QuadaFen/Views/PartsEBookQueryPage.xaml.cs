/*
 * Hosts an H5 parts e-book query site inside a web view and keeps the native toolbar, back gesture
 * and shell back button in step with the H5 page being shown. On first appearance it shows a
 * loading popup and loads the filter page. The Navigated handler closes the popup, handles login
 * redirects by saving cookies and reloading the filter page, pushes the app theme into the page,
 * and shows the scan toolbar item only on filter URLs. Shell back requests go through
 * OnPageClosing, which asks the H5 page via JavaScript whether it can go back. The H5 side reports
 * page changes through the registered CurrentPage callback.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using QuadaFen.Resources;
using QuadaFen.Util;
using QuadaFen.Consts;
using QuadaFen.Services;
using static QuadaFen.Controls.WebViewSaveCookie;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartsEBookQueryPage : QuadaFen.Controls.ContentPageNoBack
    {
        /// <summary>
        /// Navigation stack depth recorded each time the page appears.
        /// </summary>
        public int CurrentPageLevel { get; set; }
        /// <summary>
        /// Holds the scan toolbar item so it can be removed with ToolbarItems.Clear and added back
        /// later; each Add is paired with a += of the click handler and each Clear with a -=.
        /// </summary>
        private ToolbarItem AuxiliaryTool { get; set; }
        /// <summary>
        /// Scan step counter: 0 normally, set to 1 by a scan click, then moved to 2 and back to 0
        /// by the next two iOS CanGoBack calls, which skip toolbar updates while it is not 0.
        /// </summary>
        private int AuxiliaryState { get; set; }
        /// <summary>
        /// True until the first Navigated event, so the loading popup and the initial URL load
        /// happen only on the first OnAppearing.
        /// </summary>
        public bool Init { get; set; }

        public PartsEBookQueryPage()
        {
            Logger.o.Info("PartsEBookQueryWebView()");
            Init = true;

            InitializeComponent();

            // 註冊載入H5頁面時的事件處理
            PartsEBookQueryWebView.RegisterAction(data => CurrentPage(data));

            AuxiliaryState = 0;
            AuxiliaryTool = ScanToolbar;
            // The item starts detached and off the toolbar; it is added back once a filter page is
            // detected.
            AuxiliaryTool.Clicked -= ScanToolbar_Clicked;
            ToolbarItems.Clear();

            // On a theme change the current URL is passed through Utility.GetNewUrl again and
            // reloaded; the cast expects a UrlWebViewSource.
            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) => {
                string loginInfo = ((UrlWebViewSource)PartsEBookQueryWebView.Source).Url;

                PartsEBookQueryWebView.Source = new UrlWebViewSource
                {
                    Url = Utility.GetNewUrl(loginInfo)
                };

                PartsEBookQueryWebView.Reload();
            });

            Shell.SetTabBarIsVisible(this, false);
        }

        protected override async void OnAppearing()
        {

            // While this page is visible, shell back requests are routed here; OnDisappearing
            // clears the hook.
            AppShell.PageClosing = OnPageClosing;
            base.OnAppearing();
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
            if (Init)
            {
                //顯示讀取中
                await PopupH5Refreshing.DisplayAsync();

                PartsEBookQueryWebView.Source = new UrlWebViewSource
                {
                    Url = Utility.GetNewUrl($"{Config.BaseH5Url}/parts/ebook/filter"),
                };

                // Android shows the web view at once, while iOS waits for Navigated to report a
                // URL that is neither the root nor a login URL.
                if (Device.RuntimePlatform == "Android")
                {
                    PartsEBookQueryWebView.IsVisible = true;
                }
            }
        }

        protected override void OnDisappearing()
        {
            AppShell.PageClosing = null;
            // Reset here and recomputed by the LoadingPage handler on the next page load.
            IsBackGestureAllowed = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Completes the waiter with true when the web view stepped back itself, which tells the
        /// shell to cancel closing; false lets the page close.
        /// </summary>
        private async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            Logger.o.Info("PartsEBookQueryWebView OnPageClosing");
            bool shouldCancel = false;
            if (await CanGoBack())
            {
                PartsEBookQueryWebView.GoBack();
                shouldCancel = true;
            }

            shouldCancelWaiter.SetResult(shouldCancel);
        }

        private async void PartsEBookQueryWebView_LoadingPage(object sender, QuadaFen.Controls.WebViewSaveCookie.WebViewLoadingEventArgs e)
        {
            IsBackGestureAllowed = await CanGoBack();
        }

        /// <summary>
        /// True only when the source URL and the H5 page name are both non-empty, the page name is
        /// not "filter", and the URL is not the bare root, e.g. a "list" page gives true and
        /// "filter" gives false. Any exception gives false. On iOS it also reapplies the theme and
        /// updates the toolbar as a side effect.
        /// </summary>
        private async Task<bool> CanGoBack()
        {
            try
            {
                UrlWebViewSource urlWebViewSource = (UrlWebViewSource)PartsEBookQueryWebView.Source;
                string lastUrl = urlWebViewSource.Url;
                // The H5 page's currentPage() function names the page; a null result is tolerated
                // below.
                string sCurrentPage = await PartsEBookQueryWebView.EvaluateJavaScriptAsync("currentPage()");

                if (Device.RuntimePlatform == "iOS")
                {
                    if (Utility.IsAppDarkTheme()) //iOS後面按顯示深淺色
                    {
                        // Theme calls are not awaited, so the result is returned without waiting
                        // for them.
                        PartsEBookQueryWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                    }
                    else
                    {
                        PartsEBookQueryWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                    }

                    // After a scan click sets state 1, the next call moves it to 2 and the one
                    // after that resets it to 0, so neither of these two calls changes the
                    // toolbar.
                    if (AuxiliaryState != 2)
                    {
                        if (AuxiliaryState == 0)
                        {
                            if (sCurrentPage == "filter") //H5註冊變更頁面為登入頁 
                            {
                                if (!ToolbarItems.Contains(AuxiliaryTool))
                                {
                                    AuxiliaryTool.Clicked += ScanToolbar_Clicked;
                                    ToolbarItems.Add(AuxiliaryTool);
                                }
                            }
                            // 未知的頁面,有可能有登入失敗,進入重新啟動App或無登入過
                            else if (sCurrentPage != null)
                            {
                                // A null page name leaves the toolbar as it is.
                                AuxiliaryTool.Clicked -= ScanToolbar_Clicked;
                                ToolbarItems.Clear();
                            }
                        }

                        if (AuxiliaryState == 1)
                        {
                            AuxiliaryState = 2;
                        }
                    }
                    else
                    {
                        AuxiliaryState = 0;
                    }
                }

                return !string.IsNullOrEmpty(lastUrl) && !string.IsNullOrEmpty(sCurrentPage) &&
                    sCurrentPage != "filter" && lastUrl != Config.BaseH5Url + "/";
            }
            catch (Exception ex)
            {
                Logger.o.Error(ex.StackTrace);
                return false;
            }
        }
        private async void ScanToolbar_Clicked(object sender, EventArgs e)
        {
            Logger.o.Info("PartsEBookQueryPage ScanToolbar_Clicked");
            // The item is removed before the JavaScript call, so it cannot be tapped again while
            // the call is pending.
            AuxiliaryTool.Clicked -= ScanToolbar_Clicked;
            ToolbarItems.Clear();
            AuxiliaryState = 1;
            try
            {
                // The model type returned by the page is appended to the material list URL as is,
                // without Utility.GetNewUrl.
                string strData = await PartsEBookQueryWebView.EvaluateJavaScriptAsync("jsGetModelType()");
                PartsEBookQueryWebView.Source = new UrlWebViewSource
                {
                    Url = Config.BaseH5Url + "/parts/material/list?modelType=" + strData
                };

            }
            catch (Exception ex)
            {
                Logger.o.Error(ex.StackTrace);
            }
        }


        private async void PartsEBookQueryWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Logger.o.Info("PartsEBookQueryWebView_Navigated");
            // The first navigation closes the popup opened in OnAppearing and ends the initial
            // phase.
            if (Init)
            {
                //關閉讀取中
                await PopupH5Refreshing.Close();
                Init = false;
            }
            if (!string.IsNullOrEmpty(e.Url))
            {
                // Navigations to the bare root URL are ignored.
                if (e.Url != Config.BaseH5Url + "/")
                {
                    // 檢查網址中是否有帶入loginName。
                    if (Utility.IsLogin(e.Url))
                    {
                        // Cookies are saved both through the platform service and the web view,
                        // then after a two second pause the filter page is loaded again.
                        DependencyService.Get<IHybridCookieSaver>().SaveHttpCookies();
                        PartsEBookQueryWebView.SaveCookie();
                        await Task.Delay(2000);
                        PartsEBookQueryWebView.Source = new UrlWebViewSource
                        {
                            Url = Utility.GetNewUrl($"{Config.BaseH5Url}/parts/ebook/filter"),
                        };
                    }
                    else
                    {
                        try
                        {
                            if (Utility.IsAppDarkTheme()) //Android後面按顯示深淺色
                            {
                                PartsEBookQueryWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                            }
                            else
                            {
                                PartsEBookQueryWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.o.Error(ex.StackTrace);
                        }

                        // The scan item is shown only when the URL contains the filter path and is
                        // removed on any other page.
                        if (e.Url.Contains("/parts/ebook/filter"))
                        {
                            if (!ToolbarItems.Contains(AuxiliaryTool))
                            {
                                AuxiliaryTool.Clicked += ScanToolbar_Clicked;
                                ToolbarItems.Add(AuxiliaryTool);
                            }
                        }
                        else
                        {
                            AuxiliaryTool.Clicked -= ScanToolbar_Clicked;
                            ToolbarItems.Clear();
                        }

                        if (Device.RuntimePlatform == "iOS")
                        {
                            PartsEBookQueryWebView.IsVisible = true;
                        }
                    }
                }
            }
            else
            {
                // An empty navigated URL hides the web view.
                PartsEBookQueryWebView.IsVisible = false;
            }
        }

        /// <summary>
        /// Invoked by the H5 page through RegisterAction with the name of the page it has switched
        /// to.
        /// </summary>
        private void CurrentPage(string currentPage)
        {
            switch (currentPage)
            {
                // 跳至登入頁Url加入帳號
                case "login":
                    var userProfile = AuthService.I.UserProfile;
                    // Without a login name the login page is left as it is.
                    if (string.IsNullOrEmpty(userProfile.UserLoginName))
                    {
                        return;
                    }

                    // Fills the {loginName} placeholder in the query and prefixes the base URL
                    // with "/#" removed, so a base of X/# becomes X followed by the query.
                    string sLoginUrl = Config.H5LoadingQuery.Replace("{loginName}", userProfile.UserLoginName);
                    if (Device.RuntimePlatform == "Android")
                    {
                        // On Android the source change is marshalled to the main thread.
                        Device.BeginInvokeOnMainThread(() => PartsEBookQueryWebView.Source = new UrlWebViewSource
                        {
                            Url = Config.BaseH5Url.Replace("/#", "") + sLoginUrl
                        });
                    }
                    else
                    {
                        PartsEBookQueryWebView.Source = new UrlWebViewSource
                        {
                            Url = Config.BaseH5Url.Replace("/#", "") + sLoginUrl
                        };
                    }
                    break;

                // 登入驗證成功,顯示Web -> 手機操作
                case "filter":
                    // A reported filter page removes the scan item.
                    AuxiliaryTool.Clicked -= ScanToolbar_Clicked;
                    ToolbarItems.Clear();
                    break;
            }
        }
    }
}
