/*
 * Settings screen code-behind. It binds a new view model, shows or hides platform-specific rows
 * and messages at construction, and turns each row tap into a pushed page. On appearing it records
 * the navigation stack depth. Every navigating handler compares the current depth against it, so a
 * tap while a child page is already on the stack does nothing. Between appearing and disappearing
 * it keeps the status bar and images in step with theme changes. On leaving it restores the
 * navigation bar color and drops the subscription.
 */
using QuadaFen.Models;
using QuadaFen.PlatformServices;
using QuadaFen.Resources;
using QuadaFen.Services;
using static QuadaFen.Services.ThemeService;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        SettingViewModel settingViewModel;

        /// <summary>
        /// Stack depth seen when this page last appeared. For example, if the page appears with a
        /// count of 1, the first tap pushes a page and the count becomes 2, so a quick second tap
        /// returns early because 2 &gt; 1.
        /// </summary>
        public int currentPageLevel = 0;

        public SettingsPage()
        {
            Logger.o.Info("SettingsPage constructor");
            InitializeComponent();
            settingViewModel = new SettingViewModel();
            BindingContext = settingViewModel;

            // On iOS the dark mode row is hidden only when the OS lacks dark mode support. Other
            // platforms always keep it visible.
            if (Device.RuntimePlatform == "iOS" && !OSThemeService.IsDarkModeSupported())
            {
                DarkModeGrid.IsVisible = false;
            }

            if (Device.RuntimePlatform == "iOS")
            {
                AndroidMessage.IsVisible = false;
                IOSMessage.IsVisible = true;
            }
            else
            {
                AndroidMessage.IsVisible = true;
                IOSMessage.IsVisible = false;
            }
        }

        protected override void OnAppearing()
        {
            Logger.o.Info("SettingsPage OnAppearing");
            base.OnAppearing();

            // Taken on every appearance, so the guard resets after the user returns from a child
            // page.
            currentPageLevel = Shell.Current.Navigation.NavigationStack.Count;

            OSThemeService.SetStatusBarBackgroundColor((Color)Application.Current.Resources["SettingTopBackgroundColor"]);
            ThemeService.ReloadImages(TopLevelLayout);
            // The handler reads the color from the current resource dictionary again, so a theme
            // switch while this page is shown picks up the new value. It must be paired with the
            // Unsubscribe in OnDisappearing.
            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) =>
            {
                OSThemeService.SetStatusBarBackgroundColor((Color)Application.Current.Resources["SettingTopBackgroundColor"]);
                ThemeService.ReloadImages(TopLevelLayout);
            });

            settingViewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            Logger.o.Info("SettingsPage OnDisappearing");

            // Puts back the color other pages use, since OnAppearing replaced it with the settings
            // color.
            OSThemeService.SetStatusBarBackgroundColor((Color)Application.Current.Resources["NavigationBarColor"]);
            MessagingCenter.Unsubscribe<ThemeService>(this, "ThemeChanged");
            base.OnDisappearing();
        }

        async void PhoneGrid_Tapped(object sender, EventArgs e)
        {
            if (Shell.Current.Navigation.NavigationStack.Count > currentPageLevel)
                return;

            await Shell.Current.Navigation.PushAsync(new PhonePage());
        }

        async void EmailGrid_Tapped(object sender, EventArgs e)
        {
            if (Shell.Current.Navigation.NavigationStack.Count > currentPageLevel)
                return;

            await Shell.Current.Navigation.PushAsync(new EmailPage(settingViewModel.Email));
        }

        async void DarkModeGrid_Tapped(object sender, EventArgs e)
        {
            if (Shell.Current.Navigation.NavigationStack.Count > currentPageLevel)
                return;

            await Shell.Current.Navigation.PushAsync(new DarkModePage());
        }

        async void LegalNoticeGrid_Tapped(object sender, EventArgs e)
        {
            if (Shell.Current.Navigation.NavigationStack.Count > currentPageLevel)
                return;

            await Shell.Current.Navigation.PushAsync(new LegalNoticePage(AppResources.PrivacyNoticeContent, AppResources.PrivacyNotice));
        }

        async void ContactUsGrid_Tapped(object sender, EventArgs e)
        {
            if (Shell.Current.Navigation.NavigationStack.Count > currentPageLevel)
                return;

            await Shell.Current.Navigation.PushAsync(new ContactUsPage());
        }

        async void VersionGrid_Tapped(object sender, EventArgs e)
        {
            if (Shell.Current.Navigation.NavigationStack.Count > currentPageLevel)
                return;

            await Shell.Current.Navigation.PushAsync(new VersionPage(0));
        }

        async void FeedbackGrid_Tapped(object sender, EventArgs e)
        {
            if (Shell.Current.Navigation.NavigationStack.Count > currentPageLevel)
                return;

            await Shell.Current.Navigation.PushAsync(new FeedbackPage());
        }

        async void NotificationButton_Clicked(object sender, EventArgs e)
        {
            if (Shell.Current.Navigation.NavigationStack.Count > currentPageLevel)
                return;

            // Navigates by Shell route name instead of pushing an instance, behind the same depth
            // guard.
            await Shell.Current.GoToAsync("NotificationsListPage");
        }

        /// <summary>
        /// This handler has no depth guard. Any exception from resolving or calling the platform
        /// service, including a null result from DependencyService.Get when nothing is registered,
        /// is caught and logged instead of propagating.
        /// </summary>
        void VersionUpdate_Tapped(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<IVersionUpdate>().VersionUpdated(settingViewModel.AppUrl);
            }
            catch
            {
                Logger.o.Error(e);
                return;
            }
        }

    }
}
