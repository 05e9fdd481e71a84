/*
 * Hosts a web-based single sign-on flow in a Xamarin.Forms page: the constructor restores saved
 * cookies, points the web view at the login or logout URL, and starts a 30-second fallback that
 * swaps the loading view for the login view. Navigation and loading-progress events from the web
 * view persist cookies and route on the URL, and a callback URL triggers OnLoginSuccess.
 * OnLoginSuccess reads the page's JavaScript results, optionally asks ValidateUserHandler what to
 * do, stores the login, releases any WaitForComplete caller, checks the PIN and navigates by Shell
 * route. The isCancelled flag and a one-slot semaphore together stop overlapping callback events
 * from logging in twice.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using QuadaFen.Util;
using QuadaFen.Services;
using QuadaFen.Api;
using QuadaFen.Controls;
using System.Threading.Tasks;
using System.Threading;


namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Result of the validation handler: GoBack turns the success route into "..", Logout
        /// reloads the logout page without storing the login, GoNext additionally broadcasts
        /// "UserChanged", and None adds nothing.
        /// </summary>
        public enum LoginAction
        {
            None,
            GoBack,
            GoNext,
            Logout,
        }
        /// <summary>
        /// Stays null until WaitForComplete runs, so OnLoginSuccess completes it through a
        /// null-conditional call.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;
        public int currentPageLevel;
        /// <summary>
        /// Loading-progress threshold for treating the callback URL as reached: 11% qualifies, 10%
        /// does not.
        /// </summary>
        private const int LoadingSuccessPercentage = 10;
        /// <summary>
        /// Shell route used after a successful login; a GoBack validation result replaces it with
        /// "..".
        /// </summary>
        private string successPageUri;
        /// <summary>
        /// Set after a login completes and cleared when the web view starts any new navigation;
        /// while true, Navigated events and OnLoginSuccess exit early.
        /// </summary>
        private bool isCancelled;
        private readonly ValidateUser ValidateUserHandler;
        public delegate Task<LoginAction> ValidateUser(string Username);
        private Task<bool> PopupClosedTask => _taskCompletionSource.Task;
        /// <summary>
        /// Each call creates a new source, so only the most recent waiter is released by
        /// OnLoginSuccess.
        /// </summary>
        public async Task WaitForComplete()
        {
            _taskCompletionSource = new TaskCompletionSource<bool>();
            await PopupClosedTask;
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the page cannot be dismissed that
        /// way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Android back button logic.
            return true;
        }

        /// <summary>
        /// Serializes OnLoginSuccess, because Navigated and LoadingPage can both report the same
        /// callback URL.
        /// </summary>
        readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Cookies are restored before Source is set so the first request carries the saved
        /// session; shouldNotLogout false loads the logout URL, whose Navigated handling then loads
        /// the login URL.
        /// </summary>
        public LoginPage(string nextPageUri, bool shouldNotLogout = true, ValidateUser validateUserHandler = null)
        {
            Logger.o.Info("LoginPage constructor");
            InitializeComponent();
            successPageUri = nextPageUri;
            ValidateUserHandler = validateUserHandler;
            DependencyService.Get<ICookieSaver>().LoadHttpCookies();
            WebViewLogin.LoadCookie();

            WebViewLogin.Source = new UrlWebViewSource { Url = shouldNotLogout ? Utility.GetLoginURL() : Utility.GetLogoutURL() };
            Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 0, 30), () =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Only acts if no navigation has finished yet, since Navigated hides the
                    // loading view itself.
                    if (LoadingView.IsVisible)
                    {
                        LoadingView.IsVisible = false;
                        LoginView.IsVisible = true;
                        Logger.o.Info("LoginPage cannot connect to login server after 30 seconds");
                    }

                });
                // Returning false stops the timer, so this check fires only once.
                return false; // runs again, or false to stop
            });

        }
        public Task Initialization { get; private set; }

        /// <summary>
        /// Test login, then a PIN prompt when no PIN is stored, then Shell navigation to the
        /// success route.
        /// </summary>
        protected async Task InitializeAsync()
        {
            await AuthService.LoginForTest();
            var pin = await PINService.GetPIN();
            if (string.IsNullOrEmpty(pin))
                await PINInputPage.Display();
            // go to Navigate page
            await Shell.Current.GoToAsync(successPageUri);
        }
        /// <summary>
        /// Shows the push-notification page each time this page leaves the screen.
        /// </summary>
        protected override async void OnDisappearing()
        {
            Logger.o.Info("LoginPage OnDisappearing");
            await JiguangEventsHandler.I.ShowPushNotificationPage();
        }
        /// <summary>
        /// Always reloads the login URL, even if the page was opened on the logout URL.
        /// </summary>
        void RetryButton_Clicked(System.Object sender, System.EventArgs e)
        {
            Logger.o.Info("LoginPage RetryButton_Clicked");
            WebViewLogin.Source = new UrlWebViewSource { Url = Utility.GetLoginURL() };
        }

        async void LogButton_Clicked(System.Object sender, System.EventArgs e)
        {
            await Shell.Current.Navigation.PushAsync(new NavigationPage(new VersionPage(1)));
        }

        protected async void WebViewLogin_Navigated(object sender, WebNavigatedEventArgs e)
        {
            var url = e.Url;
            Logger.o.Info($"WebViewLogin_Navigated {e.Result}, {url} ");

            // The first completed navigation, even a failed one, reveals the login view.
            if (LoadingView.IsVisible)
            {
                LoadingView.IsVisible = false;
                LoginView.IsVisible = true;
            }

            if (isCancelled)
                return;

            // Cookies are saved for every non-ignored navigation before the result is checked, so
            // failed loads also persist them.
            DependencyService.Get<ICookieSaver>().SaveHttpCookies();
            WebViewLogin.SaveCookie();
            if (e.Result == WebNavigationResult.Timeout || e.Result == WebNavigationResult.Failure || e.Result == WebNavigationResult.Cancel)
            {
                return;
            }
            else
            {
                if (url == null)
                    return;

                // Branch order matters: login and process pages are matched first, then the logout
                // prefix, then the callback. The URL is lowercased before the callback test, so a
                // CallbackUrl containing capitals could never match.
                if (url.Contains(Consts.Config.LoginHtml) || url.Contains(Consts.Config.ProcessHtml))
                {
                    AuthService.I.LogOutPushNotification();
                }
                else if (url.StartsWith(Consts.Config.LogoutHtml))
                {
                    WebViewLogin.Source = new UrlWebViewSource { Url = Utility.GetLoginURL() };
                }
                else if (url.ToLower().Contains(Consts.Config.CallbackUrl))
                {
                    await OnLoginSuccess();
                }
            }
        }

        /// <summary>
        /// Progress events can arrive before Navigated, letting the login finish while the callback
        /// page is still loading.
        /// </summary>
        async void WebViewLogin_LoadingPage(object sender, WebViewSaveCookie.WebViewLoadingEventArgs e)
        {
            var url = e.Url;
            Logger.o.Info($"WebViewLogin_LoadingPage {e.Progress}%, {url} ");

            if (url == null)
                return;

            if (e.Progress > LoadingSuccessPercentage && url.ToLower().Contains(Consts.Config.CallbackUrl))
            {
                await OnLoginSuccess();
            }
        }

        private async Task OnLoginSuccess(bool isNavigating = false)
        {
            Logger.o.Info($"OnLoginSuccess");
            await semaphoreSlim.WaitAsync();

            try
            {
                if (isCancelled)
                    return;
                // Reads the page's global "action" variable; if it is missing the method returns
                // and a later event for the same page tries again.
                var action = await WebViewLogin.EvaluateJavaScriptAsync("action");
                if (action == null)
                    return;

                var jsonString = await WebViewLogin.EvaluateJavaScriptAsync("CallBackinfo");

                // Only an action ending in "Close" proceeds; any other value leaves isCancelled
                // false so later events retry.
                if (!action.EndsWith("Close"))
                    return;

                // DeserializeObject returns null for JSON "null", which is treated like a page
                // that is not ready.
                CallBackinfo callBackinfo = Newtonsoft.Json.JsonConvert.DeserializeObject<CallBackinfo>(jsonString);
                if (callBackinfo == null)
                    return;
                Logger.o.Info($"SSO returned");
                LoginAction loginAction = LoginAction.None;
                if (ValidateUserHandler != null)
                {
                    var validateResult = await ValidateUserHandler(callBackinfo.UserLoginName);
                    loginAction = validateResult;
                    switch (validateResult)
                    {
                        case LoginAction.GoBack:
                            successPageUri = "..";
                            break;
                        case LoginAction.Logout:
                            // Loading the logout page makes Navigated load the login page again,
                            // so the user signs in afresh; nothing is stored.
                            WebViewLogin.Source = new UrlWebViewSource { Url = Utility.GetLogoutURL() };
                            return;
                        default:
                            break;
                    }
                }
                Logger.o.Info($"SaveCookie");
                if (isNavigating)
                {
                    DependencyService.Get<ICookieSaver>().SaveHttpCookies();
                    WebViewLogin.SaveCookie();
                }

                // Both token timestamps start at the same local time.
                callBackinfo.LastTokenTime = DateTime.Now;
                callBackinfo.LastRefreshTokenTime = DateTime.Now;
                AuthService.I.Login(callBackinfo);        // Store api key and login info
                AuthService.I.SaveProfile();
                // The waiter is released before the PIN prompt and navigation, so it resumes while
                // those are still running.
                _taskCompletionSource?.SetResult(true);     // Release Login popup FIND return value
                Utility.InitializeDataStore();
                Utility.InitializeCultureInfo();

                // check Pin
                var pin = await PINService.GetPIN();
                if (string.IsNullOrEmpty(pin))
                    await PINInputPage.Display();

                if (loginAction == LoginAction.GoNext)
                {
                    MessagingCenter.Send<Application, bool>(Application.Current, "UserChanged", true);
                }
                if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                {
                    var currentTheme = ThemeService.I.Current;
                    /* Call ChangeStatusBarColor() once more to make sure the color has
                     * been retrieved from theme.xaml in Android devices as ThemeChanged 
                     * messeages are looped in UI thread and only applied when window focused */
                    ThemeService.I.Current = ThemeService.Mode.LightMode;
                    ThemeService.I.Current = currentTheme;

                    MessagingCenter.Send<Xamarin.Forms.Application, bool>(Xamarin.Forms.Application.Current, "ThemeChanged", true);
                }
                AuthService.UpdatePermissionsAsync().ConfigureAwait(false);

                var userInfo = AuthService.I.UserProfile;
                // EndCustomer1 and EndCustomer2 users missing their contact detail (phone number
                // for CN users, email otherwise) go to the first-login page; everyone else goes to
                // successPageUri.
                if (userInfo.IsCNUser)
                {
                    if ("EndCustomer1".Equals(userInfo.UserType) || "EndCustomer2".Equals(userInfo.UserType))
                    {
                        if (string.IsNullOrEmpty(userInfo.PhoneNumber))
                        {
                            await Shell.Current.GoToAsync("//MainECFirstLoginPage");
                        }
                        else
                            await GoNextPage();
                    }
                    else
                        await GoNextPage();
                }
                else
                {
                    if ("EndCustomer1".Equals(userInfo.UserType) || "EndCustomer2".Equals(userInfo.UserType))
                    {
                        if (string.IsNullOrEmpty(userInfo.Email))
                        {
                            await Shell.Current.GoToAsync("//MainECFirstLoginPage");
                        }
                        else
                            await GoNextPage();
                    }
                    else
                        await GoNextPage();
                }
                // Set only after navigation finishes, so callback events arriving later are
                // ignored until a new navigation begins.
                isCancelled = true;

                // Reads successPageUri at call time, so a GoBack result applied earlier is
                // respected.
                async Task GoNextPage()
                {
                    Logger.o.Info("Before GoToAsync " + successPageUri);
                    await Shell.Current.GoToAsync(successPageUri);
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and swallowed; the finally block still frees the semaphore
                // so later events can retry.
                Logger.o.Error(ex);
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }


        /// <summary>
        /// Fills the page's cwsUID input from the stored CWSID preference, but only when exactly
        /// one such input exists.
        /// </summary>
        private async Task AutoFillUsername()
        {
            Logger.o.Info($"AutoLoadUsername");
            if (Preferences.ContainsKey("CWSID"))
            {
                var textCount = await WebViewLogin.EvaluateJavaScriptAsync("$(\"input[name = 'cwsUID']\").length");
                if (textCount == "1")
                {
                    string username = Preferences.Get("CWSID", "");
                    Logger.o.Info($"current username is empty so fill username " + username);
                    // Serializing the username to JSON produces a quoted, escaped JavaScript
                    // string literal, so quotes in the name cannot break the script.
                    string js = "$(\"input[name = 'cwsUID']\")[0].value = " + Newtonsoft.Json.JsonConvert.SerializeObject(username);
                    await WebViewLogin.EvaluateJavaScriptAsync(js);
                }
            }
        }
        protected void WebViewLogin_Navigating(object sender, WebNavigatingEventArgs e)
        {
            Logger.o.Info($"WebViewLogin_Navigating");
            // Re-enables login handling for each new page, for example after a
            // validation-triggered logout.
            isCancelled = false;
        }
    }
}
