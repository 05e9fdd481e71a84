/*
 * Hosts a hybrid web view that shows a web page for drawing a fence, reads the drawn fence back
 * through JavaScript, and passes it on to FenceCreateFinalPage. The page route comes from the view
 * model's FenceType. The URL is loaded once on first appearance behind a loading popup, and the
 * Navigated handler closes that popup. If the web view lands on a login URL, cookies are saved and
 * the fence route is reloaded. If the web page reports "login" through the registered action, a
 * login query URL is loaded instead. Back navigation hooks into AppShell.PageClosing only while
 * the page is shown.
 */
using System;
using System.Threading.Tasks;
using QuadaFen.ViewModels;
using QuadaFen.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Diagnostics;
using QuadaFen.Util;
using Xamarin.Essentials;
using QuadaFen.Services;
using QuadaFen.Consts;
using QuadaFen.Controls;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Shapes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.PlatformConfiguration;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FenceCreateMapPage : ContentPageNoBack
    {
        /// <summary>
        /// Shared with FenceCreateFinalPage, which receives the LatLon and Radius filled in here.
        /// </summary>
        private FenceCreateViewModel _viewModel;
        /// <summary>
        /// Route name appended to Config.BaseH5Url plus "/"; it is reused when the page is reloaded
        /// after a login.
        /// </summary>
        public string PageURl;
        public FenceCreateMapPage(FenceCreateViewModel viewModel)
        {
            PageURl = "fenceCreateCircle";
            Logger.o.Info("FenceCreateMapPage()");
            // Stays true until the first Navigated event, so the popup and the initial load happen
            // only once.
            Init = true;
     		InitializeComponent();
            
            // The web page calls back with a page name string, which CurrentPage handles.
            FenceCreateMapWebView.RegisterAction(data => CurrentPage(data));
            BindingContext = _viewModel = viewModel;


            // English and Chinese labels map to the same route, so "四边形" gives fenceCreateSquare;
            // any other value keeps the circle default.
            switch (viewModel.FenceType)
            {
                case "Circle":
                case "圆形":
                    PageURl = "fenceCreateCircle";
                    break;
                case "Triangle":
                case "三角形":
                    PageURl = "fenceCreateTriangle";
                    break;
                case "Quadrilateral":
                case "四边形":
                    PageURl = "fenceCreateSquare";
                    break;
                default:
                    break;
            }
            #region Modify the location of next button 
            if (Device.RuntimePlatform == Device.iOS)
            {
                NextBtn.Margin = new Thickness(20, 5, 20, -15);
            }
            else
            {
                NextBtn.Margin = new Thickness(20, 10, 20, 15);
            }
            #endregion
            // Hides the Shell tab bar for this page.
            Shell.SetTabBarIsVisible(this, false);
        }
        protected override async void OnAppearing()
        {
 
            // Registered only while the page is visible; OnDisappearing sets it back to null.
            AppShell.PageClosing = OnPageClosing;
            base.OnAppearing();
            // Stack depth when shown, for example 3; after the final page is pushed the depth is
            // 4, and later Next taps see 4 > 3 and return.
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
            // Returning from the final page does not reload the map, because Init is already false
            // by then.
            if (Init)
            {
                // Loading Page
                await PopupH5Refreshing.DisplayAsync();
                FenceCreateMapWebView.On<Xamarin.Forms.PlatformConfiguration.Android>().SetMixedContentMode(MixedContentHandling.AlwaysAllow);
                FenceCreateMapWebView.Source = new UrlWebViewSource() { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/" + PageURl) };
                Logger.o.Info("LoadingWebView_Navigated: " + Utility.GetNewUrlv2(Config.BaseH5Url + PageURl));
                if (Device.RuntimePlatform == Device.Android)
                {
                    // Android shows the web view at once; iOS waits until a non-login Navigated
                    // event.
                    FenceCreateMapWebView.IsVisible = true;
                }
                
            }
        }

        protected override void OnDisappearing()
        {
            AppShell.PageClosing = null;
            IsBackGestureAllowed = false;
            base.OnDisappearing();
        }


        public bool Init { set; get; }
        public bool InProgress { set; get; }
        /// <summary>
        /// Resolves the waiter with true when the web view went back, so the shell cancels the
        /// close; with false the page closes. CanGoBack returns false here, so the result is false.
        /// </summary>
        async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            Logger.o.Info("UsageDataWebView OnPageClosing");
            bool result = false;
            if (await CanGoBack())
            {
                FenceCreateMapWebView.GoBack();
                result = true;
            }
            shouldCancelWaiter.SetResult(result);
        }
  
        public int CurrentPageLevel { set; get; }
        protected async void OnNextButtonClicked(object sender, EventArgs e)
        {
            // The script is expected to return JSON with latlon and radius; a null result is
            // treated as the map not being ready.
            var fenceinfo = await this.FenceCreateMapWebView.EvaluateJavaScriptAsync("jsGetQueryParam()");
            if (fenceinfo == null)
            {
                await PopupToast.Display(AppResources.PleaseWaitForTheMap);
                return;
            }
            Logger.o.Info("FenceCreatePage.OnNextButtonClicked.Fence: " + fenceinfo);
            FenceObj item = JsonConvert.DeserializeObject<FenceObj>(fenceinfo);
            _viewModel.LatLon = item.latlon;
            // An empty latlon leaves the page without navigating and shows no message.
            if (_viewModel.LatLon == null || _viewModel.LatLon == "")
            {
                return;
            }
            _viewModel.Radius = item.radius;
            Logger.o.Info("FenceCreatePage.OnNextButtonClicked: " + Shell.Current.Navigation.NavigationStack.Count.ToString());
            // Stops a second push when a page has already been pushed above this one.
            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
            {
                return;
            }
            await this.Navigation.PushAsync(new FenceCreateFinalPage(_viewModel));

        }

        /// <summary>
        /// Both fields are strings and are copied unchanged into the view model.
        /// </summary>
        public class FenceObj
        {
            public string latlon { get; set; }
            public string radius { get; set; }
        }

        /// <summary>
        /// Refreshes the back gesture flag on each loading event of the web view.
        /// </summary>
        private async void FenceCreateMapWebView_LoadingPage(object sender, HybridWebView.WebViewLoadingEventArgs e)
        { 
            IsBackGestureAllowed = await CanGoBack();
        }


        private async Task<bool> CanGoBack()
        {
            return false;
        }

        private async void FenceCreateMapWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Logger.o.Info("FenceCreateMapWebView_Navigated");
            // Closes the popup opened in OnAppearing on the first navigation only.
            if (Init)
            {
                await PopupH5Refreshing.Close();
                Init = false; ;
            }

            if (!string.IsNullOrEmpty(e.Url))
            {
                Logger.o.Info("FenceCreateMapWebView_Navigated.URLISNULL?");
                // The bare base URL is neither treated as login nor used to reveal the view.
                if (e.Url != Config.BaseH5Url + "/")
                {
                    Logger.o.Info("FenceCreateMapWebView_Navigated.URLISNULL?" + e.Url);

                    // Cookies are saved both natively and in the web view, then there is a 2
                    // second wait before the fence route is reloaded.
                    if (Utility.IsLogin(e.Url))
                    {
                        Logger.o.Info("FenceCreateMapWebView_Navigated.ISLOGIN?" + e.Url);
                        DependencyService.Get<IHybridCookieSaver>()
                                     .SaveHttpCookies();
                        FenceCreateMapWebView.SaveCookie();
                        await Task.Delay(2000);
                        FenceCreateMapWebView.Source = new UrlWebViewSource() { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/" + PageURl) };
                        Logger.o.Info("FenceCreateMapWebView_Navigated" + Utility.GetNewUrlv2(Config.BaseH5Url + "/" + PageURl));
                    }
                    else
                    {
                        try
                        {
                            // Any exception from the theme check is logged only, so navigation
                            // handling goes on.
                            Utility.IsAppDarkTheme();
                        }
                        catch (Exception err)
                        {
                            Logger.o.Error(err.StackTrace);
                        }
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            FenceCreateMapWebView.IsVisible = true;
                        }
                    }
                }
            }
            else
            {
                // An empty URL hides the web view.
                FenceCreateMapWebView.IsVisible = false;
            }
        }

        private async void FenceCreateMapWebView__Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Only shows a toast; the navigation is not cancelled.
            if (string.IsNullOrEmpty(e.Url))
            {
                await PopupToast.Display(AppResources.DefaultConnectionError);
            }
        }
        /// <summary>
        /// Acts only on "login" with a non-empty login name. It replaces {loginName} in
        /// Config.H5LoadingQuery and appends the result to the base URL with "/#" removed.
        /// </summary>
        private void CurrentPage(string currentPage)
        {
            if (currentPage == "login")
            {
                if (!string.IsNullOrEmpty(AuthService.I.UserProfile.UserLoginName))
                {
                    Logger.o.Info("FenceCreateMapWebView.CurrentPage.LoginPage");
                    var loginfo = Config.H5LoadingQuery.Replace("{loginName}", AuthService.I.UserProfile.UserLoginName);
                    // On Android the source change is posted to the main thread; other platforms
                    // set it directly.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            FenceCreateMapWebView.Source = new UrlWebViewSource() { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };
                        });
                    }
                    else
                    {
                        FenceCreateMapWebView.Source = new UrlWebViewSource() { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };
                    }
                }
            }
        }
    }
}
