/*
 * Shows an equipment item's configuration details bound to the given view model, and hides the
 * unbind button for one user type.
 */
using System;
using QuadaFen.Services;
using QuadaFen.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigurationInfoPage : ContentPage
    {
        readonly Api.CallBackinfo userProfile = AuthService.I.UserProfile;

        public ConfigurationInfoPage(ViewModels.EquipmentDetailViewModel viewModel)
        {
            Logger.o.Info("ConfigurationInfoPage");
            InitializeComponent();
            BindingContext = viewModel;
            // The match is exact and case-sensitive, and a null UserType leaves the button
            // visible.
            UnbindButton.IsVisible = !"EndCustomer2".Equals(userProfile.UserType);
        }
    }
}
