/*
 * Clears the purchase date, country, address fields and industry code on the view model's
 * equipment whenever the second-hand switch toggles, then calls the view model's AfterModify.
 */
using QuadaFen.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuadaFen.ViewModels;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateEquipmentDetailPage : ContentPage
    {
        #region Var
        UpdateEquipmentDetailViewModel vm;
        #endregion

        public UpdateEquipmentDetailPage()
        {
            InitializeComponent();           
        }

        #region Switch Toggle
        /// <summary>
        /// Runs on every toggle, on or off, and clears the fields whatever the new switch value is.
        /// </summary>
        void IsSecondHand_Toggled(object sender, ToggledEventArgs e)
        {
            vm.Equipment.Equipmentinfo.PurchasingDate = null;
            vm.Equipment.CountryCode = null;
            vm.Equipment.AddressPostalCode = null;
            vm.Equipment.AddressNote = null;
            vm.Equipment.AddressCity = null;
            vm.Equipment.Address = null;
            vm.Equipment.IndustryCode = null;
            
            // Called only after all the fields are nulled, so AfterModify sees the cleared values.
            vm.AfterModify();
        }
        #endregion
    }
}
