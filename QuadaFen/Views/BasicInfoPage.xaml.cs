/*
 * Shows an equipment's basic information bound to a caller-supplied EquipmentDetailViewModel and
 * opens the configuration info page when tapped. OnAppearing records the navigation stack depth,
 * and the tap handler pushes only while the stack is still at that depth, so repeated taps cannot
 * stack several pages.
 */
using QuadaFen.Api;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using static QuadaFen.ViewModels.EquipmentDetailViewModel;
using static Xamarin.Essentials.Permissions;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasicInfoPage : ContentPage
    {
        public int CurrentPageLevel { get; set; }
        public EquipmentDetailViewModel equipmentDetailViewModel;
        private readonly CallBackinfo userProfile;

        public BasicInfoPage(EquipmentDetailViewModel viewModel)
        {
            userProfile = AuthService.I.UserProfile;
            Logger.o.Info("BasicInfoPage");
            InitializeComponent();
            ApplyBindings();
            BindingContext = equipmentDetailViewModel = viewModel;
            // The match is exact, so any other user type or casing keeps the button visible.
            UnbindButton.IsVisible = !"EndCustomer2".Equals(userProfile.UserType);

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The depth is, for example, 3 when this page is on top.
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        private async void EquipmentConfigurationInfo_Tapped(object sender, EventArgs e)
        {
            Logger.o.Info("BasicInfoPage EquipmentConfigurationInfo_Tapped");
            // Once a pushed page is on the stack, the depth of 4 exceeds 3, so further taps return
            // without pushing.
            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
            {
                return;
            }
            await Shell.Current.Navigation.PushAsync(new ConfigurationInfoPage(equipmentDetailViewModel));
        }

    }
}
