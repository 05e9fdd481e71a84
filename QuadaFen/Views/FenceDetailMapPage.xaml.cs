/*
 * Shows the map for one fence in a web view and lets the user delete the fence or open pages to
 * edit it or add equipment. The constructor builds the map URL's query from the fence ID. On first
 * appearance, OnAppearing shows a refreshing popup and loads that URL. CurrentWebView_Navigated
 * closes the popup and clears Init. When the web view reaches a login URL, it saves cookies and
 * reloads the map. The edit pages receive the same FenceCreateViewModel instance that this page
 * uses for deletion.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using QuadaFen.Consts;
using QuadaFen.Controls;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FenceDetailMapPage : ContentPageNoBack
    {
        /// <summary>
        /// Navigation stack depth recorded in OnAppearing. If the stack has grown past it, a page
        /// has already been pushed, so the buttons ignore further taps.
        /// </summary>
        public int CurrentPageLevel { get; set; }
        /// <summary>
        /// Stays true until the first Navigated event, so the map URL is loaded only on the first
        /// appearance and not each time the page reappears.
        /// </summary>
        public bool Init { get; set; }

        FenceCreateViewModel _viewModel;
        /// <summary>
        /// Time of the last accepted delete tap, used to ignore repeated taps. It is null until the
        /// first tap.
        /// </summary>
        DateTime? lastTapTime = null;

        string _title;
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
        /// Combined as BaseH5Url + "/" + pageUrl + pageQuery to form the map address.
        /// </summary>
        string pageUrl = "fenceMap";
        string pageQuery = "?query=";
        string FenceID = "";
        public FenceDetailMapPage(string fenceID)
        {
            Logger.o.Info("FenceMapPage()");

            Init = true;
            InitializeComponent();
            _viewModel = new FenceCreateViewModel(fenceID);
            FenceID = fenceID;
            // Appended once here. For fence ID "7", pageQuery becomes ?query={"fenceID":"7"}.
            pageQuery += JsonConvert.SerializeObject(new { fenceID = fenceID });

            // On a theme change, the current URL is passed through GetNewUrlv2 and reloaded. The
            // cast requires Source to already be a UrlWebViewSource.
            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) =>
            {
                string currentUrl = ((UrlWebViewSource)CurrentWebView.Source).Url;
                string newurl = Utility.GetNewUrlv2(currentUrl);

                CurrentWebView.Source = new UrlWebViewSource
                {
                    Url = newurl
                };

                this.CurrentWebView.Reload();
            });
                    
            Shell.SetTabBarIsVisible(this, false);
            this.CurrentWebView.Navigating += CurrentWebView_Navigating;
            this.CurrentWebView.Navigated += CurrentWebView_Navigated;
            BindingContext = this;
            PageTitle = AppResources.Fence;
        }

        protected override async void OnAppearing()
        {
            // AppShell calls this handler only while the page is visible, because OnDisappearing
            // sets it back to null.
            AppShell.PageClosing = OnPageClosing;

            base.OnAppearing();
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;

            // The Contains check stops repeated appearances from adding the icon and its Clicked
            // handler more than once.
            if (!ToolbarItems.Contains(DeleteIcon))
            {
                DeleteIcon.Clicked += Delete_Clicked;
                ToolbarItems.Add(DeleteIcon);
            }

            Logger.o.Info("Init: " + Init.ToString());

            if (Init)
            {
                // The popup stays open until CurrentWebView_Navigated closes it while Init is
                // still true.
                await PopupH5Refreshing.DisplayAsync();
             
                CurrentWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/" + pageUrl + pageQuery) };
                Logger.o.Info("LoadingWebView_Navigated: " + Utility.GetNewUrlv2( Config.BaseH5Url + "/" + pageUrl + pageQuery));
                // Android shows the web view at once. On iOS it is shown in
                // CurrentWebView_Navigated.
                if (Device.RuntimePlatform == Device.Android)
                {
                    CurrentWebView.IsVisible = true;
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
        /// Always completes the waiter with false, so page closing is never cancelled from here.
        /// </summary>
        private async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            Logger.o.Info("FenceDetailMap.OnPageClosing");
            bool shouldCancel = false;
            shouldCancelWaiter.SetResult(shouldCancel);
        }

        async void CurrentWebView_LoadingPage(object sender, WebViewSaveCookie.WebViewLoadingEventArgs e)
        {          
            IsBackGestureAllowed = await CanGoBack();
        }

        /// <summary>
        /// Returns true only for a non-empty URL other than the bare BaseH5Url + "/". Any
        /// exception, including a failed cast of Source, returns false. On iOS it also restores the
        /// delete icon and the title.
        /// </summary>
        async Task<bool> CanGoBack()
        {
            try
            {
                string currentUrl = ((UrlWebViewSource)CurrentWebView.Source).Url;
               
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (!this.ToolbarItems.Contains(DeleteIcon))
                    {
                        DeleteIcon.Clicked += Delete_Clicked;
                        ToolbarItems.Add(DeleteIcon);
                    }
                   
                    PageTitle = AppResources.Fence;
                }

                return !string.IsNullOrEmpty(currentUrl) && currentUrl != Config.BaseH5Url + "/";
            }
            catch (Exception)
            {
                return false;
            }
           
        }



        async void CurrentWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {

        }

        /// <summary>
        /// Runs after each navigation. It finishes the first load, then handles a redirect to login
        /// and sets visibility by URL.
        /// </summary>
        async void CurrentWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Logger.o.Info("FenceMapWebView_Navigated: " + e.Url);
            if (Init)
            {
                await PopupH5Refreshing.Close();
                Init = false;
            }

            if (!string.IsNullOrEmpty(e.Url))
            {
                if (e.Url != Config.BaseH5Url + "/")
                {
                    // After a login, cookies are saved both through the platform cookie service
                    // and on the web view. The two-second wait comes before the map URL is
                    // requested again.
                    if (Utility.IsLogin(e.Url))
                    {
                        DependencyService.Get<IHybridCookieSaver>().SaveHttpCookies();
                        CurrentWebView.SaveCookie();
                        await Task.Delay(2000);
                        CurrentWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/" + pageUrl + pageQuery) };
                        Logger.o.Info("LoadingWebView_Navigated" + Utility.GetNewUrlv2(Config.BaseH5Url + "/" + pageUrl + pageQuery));
                    }
                    else if (Device.RuntimePlatform == Device.iOS)
                    {
                        CurrentWebView.IsVisible = true;
                    }
                }
            }
            else
            {
                // An empty navigated URL hides the web view.
                CurrentWebView.IsVisible = false;
            }

        }


        /// <summary>
        /// Runs only for "login" with a non-empty user login name. It puts that name into
        /// {loginName} of H5LoadingQuery and loads it against BaseH5Url with "/#" removed. On
        /// Android this is done on the main thread.
        /// </summary>
        private void CurrentPage(string currentPage)
        {
            Logger.o.Info("FenceMapDetail.CurrentPage");
            if (currentPage == "login" && !string.IsNullOrEmpty(AuthService.I.UserProfile.UserLoginName))
            {
                Logger.o.Info("EquipmentOverviewPageWebView_Navigated.CurrentPage.LoginPage");
                var loginfo = Config.H5LoadingQuery.Replace("{loginName}", AuthService.I.UserProfile.UserLoginName);
                if (Device.RuntimePlatform == Device.Android)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CurrentWebView.Source = new UrlWebViewSource { Url = Config.BaseH5Url.Replace("/#", "") + loginfo};
                    });
                }
                else
                {
                    CurrentWebView.Source = new UrlWebViewSource { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };
                }
            }
        }

        async void Delete_Clicked(System.Object sender, System.EventArgs e)
        {
            // Taps within ClickIntervalMs of the last accepted tap are ignored. With 1000 ms, taps
            // at 0 and 400 ms count once. Ignored taps do not move lastTapTime.
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }
            lastTapTime = DateTime.Now;
            if (await PopupTips.DisplayAsync(AppResources.FenceDeleteTips, AppResources.Cancel, AppResources.Confirm))
            {
                // Only after the user confirms and DeleteFence reports success does the page
                // alert, go back, and ask the list to refresh.
                if (await _viewModel.DeleteFence(FenceID))
                {
                    await PopupAlert.Display(AppResources.FenceDeleteSuccess, "", AppResources.Close, true);
                    await Shell.Current.GoToAsync("..");
                    MessagingCenter.Send(nameof(FenceListViewModel), "RefreshList");
                }
            }
        }

        protected async void OnNextButtonClicked(System.Object sender, System.EventArgs e)
        {
            Logger.o.Info("FenceCreatePage.OnNextButtonClicked: " + Shell.Current.Navigation.NavigationStack.Count.ToString());
            // Skips the push if a page is already above this one.
            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
                return;
            await Navigation.PushAsync(new FenceEditPage(_viewModel));
        }

        protected async void OnAddEquipmentButtonClicked(System.Object sender, System.EventArgs e)
        {
            Logger.o.Info("FenceCreatePage.OnNextButtonClicked: " + Shell.Current.Navigation.NavigationStack.Count.ToString());
            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
                return;
            // Pushed through Shell.Current.Navigation, whereas OnNextButtonClicked uses the page's
            // own Navigation. Both pass the shared view model.
            await Shell.Current.Navigation.PushAsync(new FenceEditAddEquipmentPage(_viewModel));

        }
    }
}
