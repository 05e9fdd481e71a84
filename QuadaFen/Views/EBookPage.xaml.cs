using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using System;
using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EBookPage : ContentPage
    {
        /// <summary>
        /// Navigation stack depth captured each time this page appears; tap handlers compare
        /// against it so a second tap made while a push is already under way is ignored.
        /// </summary>
        public int CurrentPageLevel { get; set; }

        public EBookPage()
        {
            InitializeComponent();
            // Role visibility must be applied before VersionUpdate, which overrides it by hiding
            // every entry when an update is pending.
            SetEBookEntries();

            if (AuthService.I.IsAppUpdateAvailable)
            {
                VersionUpdate();
            }
        }

        private void SetEBookEntries()
        {
            Logger.o.Info("EBookPage SetEBookEntries");

            MachineEBookStackLayout.IsVisible = Utility.HasMenuMachineEBookViewRole();
            PartsEBookStackLayout.IsVisible = Utility.HasMenuPartsEBookViewRole();
            PeriodMaintenanceStackLayout.IsVisible = Utility.HasMenuPeriodPartsViewRole();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The event is static, so the page listens only while it is shown; otherwise the
            // handler would keep the page reachable and notified after it is popped.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            // Re-read on every appearance, so returning from a child page restores the baseline;
            // for example depth 2 here, 3 after a push, so a late tap sees 3 > 2 and returns.
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        #region MachineEBookButton EventHandler
        // Do you want to go to the Machine EBook Screen
        private async void MachineEBookButton_Clicked(object sender, EventArgs e)
        {
            Logger.o.Info("EBookPage MachineEBookButton_Clicked");

            //Get current page level
            var currentLevel = Shell.Current.Navigation.NavigationStack.Count;

            //Return if current page level is more than expected
            if (currentLevel > CurrentPageLevel)
            {
                // A deeper stack means a navigation from this page already started; pushing again
                // would stack duplicate pages.
                return;
            }

            //Navigate to machine ebook view page
            await Shell.Current.GoToAsync(nameof(MachineEBookQueryPage));
        }
        #endregion

        #region PartsEBookButton EventHandler
        // Do you want to go to the Parts EBook Screen
        private async void PartsEBookButton_Clicked(object sender, EventArgs e)
        {
            Logger.o.Info("PartsEBookPage PartsEBookButton_Clicked");

            //Get current page level
            var currentLevel = Shell.Current.Navigation.NavigationStack.Count;

            //Return if current page level is more than expected
            if (currentLevel > CurrentPageLevel)
            {
                return;
            }

            //Navigate to Parts ebook view page
            await Shell.Current.GoToAsync(nameof(PartsEBookQueryPage));
        }
        #endregion

        #region PeriodMaintenanceButton EventHandler
        // Do you want to go to the Periodic Maintenance Parts Screen
        private async void PeriodMaintenanceButton_Clicked(object sender, EventArgs e)
        {
            Logger.o.Info("PeriodMaintenancePartsQueryPage PeriodMaintenanceButton_Clicked");

            //Get current page level
            var currentLevel = Shell.Current.Navigation.NavigationStack.Count;

            //Return if current page level is more than expected
            if (currentLevel > CurrentPageLevel)
            {
                return;
            }

            //Navigate to Periodic Maintenance ebook view page
            await Shell.Current.GoToAsync(nameof(PeriodMaintenancePartsQueryPage));
        }
        #endregion

        #region Check if app is out of update
        private void VersionUpdate()
        {
            Logger.o.Info("EBookPage.VersionUpdate");

            //Hide Ebook selection
            MachineEBookStackLayout.IsVisible = false;
            PartsEBookStackLayout.IsVisible = false;
            PeriodMaintenanceStackLayout.IsVisible = false;

            //Hide ToolbarItems
            ToolbarItems.Clear();

            UpdateStackLayout.IsVisible = true;

            // Only one platform label is shown so the tap target matches the store wording for the
            // running platform.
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
            // The task is not awaited; a malformed or null URL throws here before the launch
            // starts.
            Launcher.OpenAsync(new Uri(AuthService.I.AppUpdateUrl));
        }
        #endregion

        #region Connectivity Changed

        private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            //Show offline connectivity
            if (e.NetworkAccess == NetworkAccess.None)
            {
                // Only loss of access is handled; the notice is never hidden again when the
                // connection returns.
                OfflineNotice.IsVisible = true;
                await PopupToast.Display(AppResources.DefaultConnectionError);
            }
        }

        #endregion
    }
}
