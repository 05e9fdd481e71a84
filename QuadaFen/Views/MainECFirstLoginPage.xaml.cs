/*
 * Runs a first-login form whose nation, province, city and district pickers form a cascade over a
 * FirstLoginViewModel. Each picker's selection handler stores the chosen item on the view model
 * and clears every list below it. When the item's Id is non-empty, it awaits the load of the next
 * level. It then enables the next picker and disables the deeper ones. Choosing a nation also
 * toggles the required-field stars and switches between phone and email entry. The view model is
 * rebuilt on appearing whenever a shared Utility flag is set.
 */
using Xamarin.Forms;
using QuadaFen.Util;
using System;
using Xamarin.Forms.Xaml;
using QuadaFen.ViewModels;
using static QuadaFen.Consts.Config;
using System.Threading.Tasks;
using QuadaFen.Models;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainECFirstLoginPage : ContentPage
    {
        /// <summary>
        /// Replaced in OnAppearing, so every handler reads this field rather than a captured copy
        /// and always acts on the current BindingContext.
        /// </summary>
        private FirstLoginViewModel firstLoginViewModel;
        public Task Initialization { get; private set; }
        public MainECFirstLoginPage()
        {
            Logger.o.Info("MainECFirstLoginPage");
            Shell.SetTabBarIsVisible(this, false);
            InitializeComponent();
            ApplyBindings();

            firstLoginViewModel = new FirstLoginViewModel(CountryPicker);
            BindingContext = firstLoginViewModel;
            // Lower pickers start disabled; each selection handler enables only the picker one
            // level below it.
            ProvincePicker.IsEnabled = false;
            CityPicker.IsEnabled = false;
            CountiesPicker.IsEnabled = false;
        }
        protected override void OnAppearing()
        {
            // The flag is cleared right after the rebuild, so one set of the flag causes exactly
            // one fresh view model.
            bool isNeedRefreshFirstLoginViewModel =  Utility.GetNeedRefreshFirstLoginViewModel();
            if (isNeedRefreshFirstLoginViewModel)
            {
                firstLoginViewModel = new FirstLoginViewModel(CountryPicker);
                BindingContext = firstLoginViewModel;
                Utility.SetNeedRefreshFirstLoginViewModel(false);
            }         
            base.OnAppearing();
        }
        private async void IsReceiveCodeLabel_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new VerificationCodePage());
        }
        private async void CountryPicker_Focused(object sender, EventArgs e)
        {
            // Loads nations lazily on the first focus while the list is empty; Initialize is
            // called without being awaited.
            if (firstLoginViewModel.NationList.Count == 0)
            {
                firstLoginViewModel.Initialize();
            }
        }
        private async void CountryPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            firstLoginViewModel.SelectedNation = (Nation)CountryPicker.SelectedItem;
            string NationID = firstLoginViewModel.SelectedNation ==null ? "" : firstLoginViewModel.SelectedNation.Id;
            // Clearing all deeper lists before loading keeps provinces, cities or districts of the
            // previous nation from lingering in the pickers.
            firstLoginViewModel.ProvinceList.Clear();
            firstLoginViewModel.CityList.Clear();
            firstLoginViewModel.CountiesList.Clear();
            // A null selection yields an empty ID, so nothing loads, yet the province picker below
            // is still enabled and left empty.
            if (!string.IsNullOrEmpty(NationID))
            {
               await this.firstLoginViewModel.ExecuteLoadProvince(NationID);
            }
            ProvincePicker.IsEnabled = true;
            CityPicker.IsEnabled = CountiesPicker.IsEnabled = false; 
            // For this case the phone field is shown and starred, and a province star is set.
            // Otherwise all three area stars are cleared, email is starred and shown, and every
            // phone control is hidden.
            if (firstLoginViewModel.isCN())
            {
                StarP.Text = "* ";
                IsReceiveCodeLabel.IsVisible = true;
                StarEmail.Text = "";               
                Phonelbl.IsVisible = true;
                EntryPhone.IsVisible = true;
                PhoneNoEntryTips.IsVisible = false;
                PhoneImg.IsVisible = true;
                Phoneline.IsVisible = true;
            }
            else
            {
                StarP.Text = "";
                StarC.Text = "";
                StarD.Text = "";
                IsReceiveCodeLabel.IsVisible = false;
                StarEmail.Text = "* ";
                EmailLabel.IsVisible = true;
                EntryEmail.IsVisible = true;
                EmailNoEntryTips.IsVisible = true;
                EmailImg.IsVisible = true;
                Phonelbl.IsVisible = false;
                EntryPhone.IsVisible = false;
                PhoneNoEntryTips.IsVisible = false;
                PhoneImg.IsVisible = false;
                Phoneline.IsVisible = false;
            }
            // With no provinces loaded, the view model's Province is set to null so no value stays
            // from an earlier nation.
            if (firstLoginViewModel.ProvinceList.Count <= 0)
            {
                firstLoginViewModel.Province = null;
            }
        }
        private async void ProvincePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            firstLoginViewModel.SelectedProvince = (Province)ProvincePicker.SelectedItem;
            this.firstLoginViewModel.CityList.Clear();
            this.firstLoginViewModel.CountiesList.Clear();
            string ProvinceID = firstLoginViewModel.SelectedProvince == null ? "":firstLoginViewModel.SelectedProvince.Id;
            if (!string.IsNullOrEmpty(ProvinceID))
            {
                await this.firstLoginViewModel.ExecuteLoadCity(ProvinceID);
            }
            CityPicker.IsEnabled = true;
            CountiesPicker.IsEnabled = false;
            // The city star appears only when cities were loaded. Otherwise City is set to null,
            // as Province is above.
            if (firstLoginViewModel.CityList.Count > 0)
            {
                StarC.Text = "* ";
            }
            else
            {
                StarC.Text = "";
                firstLoginViewModel.City = null;
            }
        }
        private async void CityPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            firstLoginViewModel.SelectedCity = (City)CityPicker.SelectedItem;
            this.firstLoginViewModel.CountiesList.Clear();
            string CityID = firstLoginViewModel.SelectedCity == null ? "":firstLoginViewModel.SelectedCity.Id;
            if (!string.IsNullOrEmpty(CityID))
            {
                await this.firstLoginViewModel.ExecuteLoadcounties(CityID);
            }
            CountiesPicker.IsEnabled = true;
            // Same rule one level down: the district star shows only when districts exist, and
            // District is otherwise nulled.
            if (firstLoginViewModel.CountiesList.Count > 0)
            {
                StarD.Text = "* ";
            }
            else
            {
                StarD.Text = "";
                firstLoginViewModel.District = null;
            }
        }
        /// <summary>
        /// The deepest level has nothing further to load; a non-empty district Id is just handed to
        /// GetCountiesID.
        /// </summary>
        private void CountiesPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            firstLoginViewModel.SelectedCounties = (Counties)CountiesPicker.SelectedItem;
            string CountiesID = firstLoginViewModel.SelectedCounties == null ? "" : firstLoginViewModel.SelectedCounties.Id;
            if (!string.IsNullOrEmpty(CountiesID))
            {
                firstLoginViewModel.GetCountiesID(CountiesID);
            }
        }
        private async void LoginOut_Clicked(object sender, EventArgs e)
        {
            // Logs out through the shared AuthService instance; this page does not navigate
            // afterwards itself.
            await Services.AuthService.I.Logout();
        }
    }
}
