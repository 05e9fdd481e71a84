/*
 * Code-behind for a home page that binds an IndexViewModel, picks ImageButton icons by the user's
 * roles, and sends taps on to other pages through Shell. The constructor sets the icons once and
 * subscribes to "UserChanged" and "ThemeChanged" messages, which either set the icons again or
 * reload the view model. OnAppearing runs the view model's appearing step, marks the app's home
 * page as loaded, shows any pending push notification page, updates the offline notice board, then
 * runs a first-login privacy flow. Every tap handler shares one debounce timestamp and checks the
 * navigation stack depth against the view model's CurrentPageLevel before navigating.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using QuadaFen.Api;
using QuadaFen.ViewModels;
using QuadaFen.Util;
using QuadaFen.Services;
using QuadaFen.Resources;

namespace QuadaFen.Views
{
    public partial class IndexPage : ContentPage
    {
        /// <summary>
        /// Also set as BindingContext; every tap handler reads CurrentPageLevel from it to decide
        /// whether this page is on top.
        /// </summary>
        IndexViewModel indexViewMode;
        /// <summary>
        /// Shared by all tap handlers, so a tap on any button blocks taps on every other button
        /// until the interval has passed.
        /// </summary>
        private DateTime? lastTapTime = null;

        public IndexPage()
        {
            Logger.o.Info("IndexPage constructor");
            InitializeComponent();
            // Each item shown in EquipmentListLayout is built by LoadEquipmentDataTemplate, passed
            // here as the DataTemplate factory.
            BindableLayout.SetItemTemplate(EquipmentListLayout, new DataTemplate(LoadEquipmentDataTemplate));

            indexViewMode = new IndexViewModel();
            BindingContext = indexViewMode;

            // Run once here so the icons match the current roles before any "UserChanged" message
            // arrives.
            UpdateUserPermissions();

            // Only a true payload makes the icons update; false leaves them as they are.
            MessagingCenter.Subscribe<Xamarin.Forms.Application, bool>(this, "UserChanged", (app, hasUpdate) =>
            {
                if (hasUpdate)
                {
                    UpdateUserPermissions();
                }
            });

            // Only on Android does a theme change reload the view model, with argument false; on
            // other platforms this handler does nothing.
            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) =>
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    indexViewMode.Reload(false);
                }
            });
        }

        /// <summary>
        /// Setting Source to another value and back raises two property changes, so the button
        /// loads its image again; ThemeService then reloads images under TopLevelLayout.
        /// </summary>
        void RefreshImages()
        {
            var src = NoticeButton.Source;
            NoticeButton.Source = "global_cloud";
            NoticeButton.Source = src;
            ThemeService.ReloadImages(TopLevelLayout);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            Logger.o.Info("LoginPage OnDisappearing");

            indexViewMode.OnAppearing();

            var currentApp = Application.Current as App;
            // The flag is set before the push notification page is awaited.
            currentApp.IsHomePageLoaded = true;
            await JiguangEventsHandler.I.ShowPushNotificationPage();

            OfflineNotice.UpdateNoticeBoard();

            Logger.o.Info(string.Format("HaveLoggedApp:{0}\nIsPolicyAccept:{1}\nIsNewPolicyAccept:{2}",
                AuthService.I.UserProfile.HaveLoggedApp,
                AuthService.IsPolicyAccept,
                AuthService.IsNewPolicyAccept));

            // The first-login flow runs only while HaveLoggedApp is false, so any failed or
            // declined step is tried again on the next OnAppearing.
            if (!AuthService.I.UserProfile.HaveLoggedApp)
            {
                // With the new policy already accepted, the server is told without a popup; on
                // success the flag is set and the "NewCookiePolicyFlag" preference is removed.
                if (AuthService.IsNewPolicyAccept)
                {
                    var result = await ApiHelper.UpdateUsersFirstLogin();
                    if (result)
                    {
                        AuthService.I.UserProfile.HaveLoggedApp = true;
                        Preferences.Remove("NewCookiePolicyFlag");
                    }
                }
                else
                {
                    // Otherwise the privacy popup is shown, and only a true result leads to the
                    // server update; a false result keeps HaveLoggedApp false.
                    var result = await PopupPrivacyNotice.DisplayAsync();

                    if (result)
                    {
                        var isUpdated = await ApiHelper.UpdateUsersFirstLogin();
                        if (isUpdated)
                        {
                            // In this branch the "NewCookiePolicyFlag" preference is not touched.
                            AuthService.I.UserProfile.HaveLoggedApp = true;
                        }
                    }
                }
            }
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            // Closes the privacy popup that OnAppearing may have opened when the page goes away.
            await PopupPrivacyNotice.CloseAsync();
        }

        private async void NotificationButton_Clicked(object sender, EventArgs e)  
        {
            // filter out fast tapping
            if (lastTapTime != null)
            {
                // Say the interval is 500 ms and the last tap was at 10:00:00.000: a tap at
                // 10:00:00.300 returns here because 10:00:00.500 is later than now, while a tap at
                // 10:00:00.600 goes on.
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }
            // The time is stored before the stack check, so a tap rejected by that check still
            // restarts the interval.
            lastTapTime = DateTime.Now;

            // make sure this is the top-most page
            if (Shell.Current.Navigation.NavigationStack.Count > indexViewMode.CurrentPageLevel)
                return;

           
            // GoToAsync with a relative route needs this string to match a route registered with
            // Shell.
            await Shell.Current.GoToAsync("NotificationsListPage");
        }

        private async void Approved_Tapped(object sender, EventArgs e)
        {
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }
            lastTapTime = DateTime.Now;
            if (Shell.Current.Navigation.NavigationStack.Count > indexViewMode.CurrentPageLevel)
                return;

            // Goes to the same page as QueryAll_Tapped.
            await Shell.Current.GoToAsync(nameof(EquipmentListPage));
        }

        private async void Rejected_Tapped(object sender, EventArgs e)
        {
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }
            lastTapTime = DateTime.Now;
            if (Shell.Current.Navigation.NavigationStack.Count > indexViewMode.CurrentPageLevel)
                return;

            // Without the role the tap does nothing, with no popup, unlike EqptBindButton_Clicked;
            // WaitApprove_Tapped behaves the same.
            if (Utility.HasEquipmentBindRole())
                await Shell.Current.GoToAsync("BindRequestTabbedPage");
        }

        /// <summary>
        /// Same steps and target as Rejected_Tapped.
        /// </summary>
        private async void WaitApprove_Tapped(object sender, EventArgs e)
        {
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }
            lastTapTime = DateTime.Now;
            if (Shell.Current.Navigation.NavigationStack.Count > indexViewMode.CurrentPageLevel)
                return;

            if (Utility.HasEquipmentBindRole())
                await Shell.Current.GoToAsync("BindRequestTabbedPage");
        }

        private async void EqptBindButton_Clicked(object sender, EventArgs e)
        {
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }
            lastTapTime = DateTime.Now;
            if (Shell.Current.Navigation.NavigationStack.Count > indexViewMode.CurrentPageLevel)
                return;

            // Same condition UpdateUserPermissions uses to choose the icon, so the active icon and
            // this navigation agree; user type "EndCustomer2" is refused even with the role.
            if (Utility.HasEquipmentBindRole() && !"EndCustomer2".Equals(AuthService.I.UserProfile.UserType))
            {
                await Shell.Current.GoToAsync("CreateBindRequestPage");
            }
            else
            {
                // The alert is shown for a missing role as well as for an "EndCustomer2" user.
                await PopupAlert.Display("", AppResources.NoAccessEquipmentManagement, AppResources.Return, true);
            }
        }

        private async void EBookButton_Clicked(object sender, EventArgs e)
        {
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }
            lastTapTime = DateTime.Now;
            if (Shell.Current.Navigation.NavigationStack.Count > indexViewMode.CurrentPageLevel)
                return;

            // The role check matches the one used for the EBookButton icon; eBookGrid_Tapped opens
            // the same page without it.
            if (Utility.HasEBookViewRole())
                await Shell.Current.GoToAsync(nameof(EBookPage));
            else
                await PopupAlert.Display("", AppResources.NoAccessEBook, AppResources.Return, true);
        }

        private async void ServiceManualButton_Clicked(object sender, EventArgs e)
        {
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }
            lastTapTime = DateTime.Now;
            if (Shell.Current.Navigation.NavigationStack.Count > indexViewMode.CurrentPageLevel)
                return;

            // The page is pushed as a new instance with two empty strings, not reached by a Shell
            // route.
            if (Utility.HasServiceManualViewRole())
                await Shell.Current.Navigation.PushAsync(new ServiceManualQueryPage("", ""));
            else
                await PopupAlert.Display("", AppResources.NoAccessServiceManual, AppResources.Return, true);
        }

        private async void EShopButton_Clicked(object sender, EventArgs e)
        {
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }
            lastTapTime = DateTime.Now;
            if (Shell.Current.Navigation.NavigationStack.Count > indexViewMode.CurrentPageLevel)
                return;

            // No role check here; the EShop icon is also set without one.
            await Shell.Current.Navigation.PushAsync(new EShopPage());
        }

        private async void QueryAll_Tapped(object sender, EventArgs e)
        {
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }
            lastTapTime = DateTime.Now;
            if (Shell.Current.Navigation.NavigationStack.Count > indexViewMode.CurrentPageLevel)
                return;

            await Shell.Current.GoToAsync(nameof(EquipmentListPage));
        }

        private async void eBookGrid_Tapped(object sender, EventArgs e)
        {
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }
            lastTapTime = DateTime.Now;
            if (Shell.Current.Navigation.NavigationStack.Count > indexViewMode.CurrentPageLevel)
                return;

            // Opens EBookPage with no role check and no alert.
            await Shell.Current.GoToAsync(nameof(EBookPage));
        }

        private async void serviceManualGrid_Tapped(object sender, EventArgs e)
        {
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }
            lastTapTime = DateTime.Now;
            if (Shell.Current.Navigation.NavigationStack.Count > indexViewMode.CurrentPageLevel)
                return;

            // Opens the service manual page with the same role check as ServiceManualButton_Clicked.
            if (Utility.HasServiceManualViewRole())
                await Shell.Current.Navigation.PushAsync(new ServiceManualQueryPage("", ""));
            else
                await PopupAlert.Display("", AppResources.NoAccessServiceManual, AppResources.Return, true);
        }

        private void VersionUpdate_Tapped(object sender, EventArgs e)
        {
            // The null-conditional covers both a null view model and a missing URL; a present URL
            // must be absolute, because the Uri constructor throws UriFormatException on a
            // malformed string.
            if (string.IsNullOrEmpty(indexViewMode?.AppUrl))
                return;
            Launcher.OpenAsync(new Uri(indexViewMode.AppUrl));
        }

        /// <summary>
        /// SetOnAppTheme gives each button a light and a dark image, so icons follow the app theme
        /// with no further code; users without a role get the "offline" image names.
        /// </summary>
        void UpdateUserPermissions()
        {
            Logger.o.Info("IndexPage UpdateUserPermissions");

            if (Utility.HasEquipmentBindRole() && !"EndCustomer2".Equals(AuthService.I.UserProfile.UserType))
            {
                EqptBindButton.SetOnAppTheme(ImageButton.SourceProperty, "index_eqptbind", "index_eqptbind_dark");
            }
            else
            {
                EqptBindButton.SetOnAppTheme(ImageButton.SourceProperty, "index_eqptbindoffline", "index_eqptbindoffline_dark");
            }

            if (Utility.HasEBookViewRole())
            {
                EBookButton.SetOnAppTheme(ImageButton.SourceProperty, "index_ebook", "index_ebook_dark");
            }
            else
            {
                EBookButton.SetOnAppTheme(ImageButton.SourceProperty, "index_ebookoffline", "index_ebookoffline_dark");
            }

            if (Utility.HasServiceManualViewRole())
            {
                ServiceManualButton.SetOnAppTheme(ImageButton.SourceProperty, "index_servicemanual", "index_servicemanual_dark");
            }
            else
            {
                ServiceManualButton.SetOnAppTheme(ImageButton.SourceProperty, "index_servicemanualoffline", "index_servicemanualoffline_dark");
            }

            // The EShop icon does not depend on any role.
            EShopButton.SetOnAppTheme(ImageButton.SourceProperty, "eshop", "eshop_dark");
        }
    }
}
