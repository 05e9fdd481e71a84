/*
 * Serves as a menu page that sends taps to equipment-related Shell pages, showing three of its
 * entries only when role checks, the user type and the absence of a pending app update allow it.
 * The constructor applies any pending update first, then the permissions, and subscribes to
 * "UserChanged" and "AppVersionUpdated" so both are reapplied later. OnAppearing records the
 * navigation stack depth, and each tap handler compares against it so that extra taps after a push
 * are ignored. When an update is pending, the entries give way to a platform-specific update
 * prompt that opens the update URL.
 */
using QuadaFen.Services;
using QuadaFen.Util;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentManagementPage : ContentPage
    {
        /// <summary>
        /// Stack depth captured in OnAppearing, used by every tap handler as the baseline depth of
        /// this page.
        /// </summary>
        public int CurrentPageLevel { get; set; }

        public EquipmentManagementPage()
        {
            Logger.o.Info("EquipmentManagementPage");
            InitializeComponent();

            if (AuthService.I.IsAppUpdateAvailable)
            {
                // VersionUpdate hides the entries before UpdateUserPermissions runs below; that
                // call keeps them hidden because each of its visibility terms requires no pending
                // update.
                VersionUpdate();
            }

            MessagingCenter.Subscribe<Xamarin.Forms.Application, bool>(this, "UserChanged", (app, hasUpdate) =>
            {
                // A false payload leaves the current visibility unchanged.
                if (hasUpdate)
                {
                    UpdateUserPermissions();
                }
            });

            UpdateUserPermissions();

            MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "AppVersionUpdated", (app) =>
            {
                VersionUpdate();
            });
        }

        void UpdateUserPermissions()
        {
            Logger.o.Info("EquipmentManagementPage.UpdateUserPermissions");
            // The three visibility rules share the pending-update term; the two bind entries also
            // exclude the "EndCustomer2" user type. The report, fault-alert and fence entries are
            // not changed here.
            EquipmentList.IsVisible = Utility.HasEquipmentManageRole() && !AuthService.I.IsAppUpdateAvailable;
            BindRequestList.IsVisible = Utility.HasEquipmentBindRequestListRole() && !"EndCustomer2".Equals(AuthService.I.UserProfile.UserType) && !AuthService.I.IsAppUpdateAvailable;
            CreateBindRequest.IsVisible = Utility.HasEquipmentBindRole() && !"EndCustomer2".Equals(AuthService.I.UserProfile.UserType) && !AuthService.I.IsAppUpdateAvailable;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-read on every appearance, so returning from a pushed page resets the baseline to
            // this page's depth.
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
            OfflineNotice.UpdateNoticeBoard();
        }

        async void EquipmentList_Tapped(object sender, EventArgs e)
        {
            Logger.o.Info("EquipmentManagementPage EquipmentList_Tapped");
            // For example, with a recorded depth of 1, the first tap pushes a page and makes the
            // count 2; further taps see 2 > 1 and return early until this page appears again.
            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
            {
                return;
            }
            await Shell.Current.GoToAsync(nameof(EquipmentListPage));
        }

        async void EquipmentReport_Tapped(object sender, EventArgs e)
        {
            Logger.o.Info("EquipmentManagementPage EquipmentReport_Tapped");
            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
            {
                return;
            }
            await Shell.Current.GoToAsync(nameof(EquipmentReportPage));
        }

        async void EquipmentFaultAlert_Tapped(object sender, EventArgs e)
        {
            Logger.o.Info("EquipmentManagementPage EquipmentFaultAlert_Tapped");
            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
            {
                return;
            }
            await Shell.Current.GoToAsync(nameof(FaultAlertPage));
        }

        async void EquipmentFence_Tapped(object sender, EventArgs e)
        {
            Logger.o.Info("EquipmentManagementPage EquipmentFence_Tapped");
            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
            {
                return;
            }
            await Shell.Current.GoToAsync(nameof(FenceListPage));
        }

        async void BindRequestList_Tapped(object sender, EventArgs e)
        {
            Logger.o.Info("EquipmentManagementPage BindRequestList_Tapped");
            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
            {
                return;
            }
            await Shell.Current.GoToAsync(nameof(BindRequestTabbedPage));
        }

        async void CreateBindRequest_Tapped(object sender, EventArgs e)
        {
            Logger.o.Info("EquipmentManagementPage CreateBindRequest_Tapped");
            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
            {
                return;
            }
            await Shell.Current.GoToAsync(nameof(CreateBindRequestPage));
        }

        void VersionUpdate()
        {
            Logger.o.Info("EBookPage.VersionUpdate");
            EquipmentList.IsVisible = false;
            BindRequestList.IsVisible = false;
            CreateBindRequest.IsVisible = false;
            UpdateStackLayout.IsVisible = true;
            // Any platform other than iOS gets the Android panel.
            if (Device.RuntimePlatform == Device.iOS)
            {
                IsIOS.IsVisible = true;
                IsAndroid.IsVisible = false;
            }
            else
            {
                IsIOS.IsVisible = false;
                IsAndroid.IsVisible = true;
            }
        }

        private void VersionUpdate_Tapped(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the launch
            // completes.
            Launcher.OpenAsync(new Uri(AuthService.I.AppUpdateUrl));
        }
    }
}
