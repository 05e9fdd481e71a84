/*
 * Shows one piece of equipment, looked up by serial number, by binding the page to a view model
 * built from that number; the switch handler copies its state into SecondHand and flags the model
 * as modified.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuadaFen.ViewModels;
using QuadaFen.Models;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateEquipmentDetailPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and shared with the toggle handler.
        /// </summary>
        EquipmentDetailViewModel equipmentDetailViewModel;

        public UpdateEquipmentDetailPage(String serialNumber)
        {
            Util.Logger.o.Info("UpdateEquipmentDetailPage");
            InitializeComponent();
            equipmentDetailViewModel = new ViewModels.EquipmentDetailViewModel(serialNumber);
            this.BindingContext = equipmentDetailViewModel;
        }

        private void IsSecondHand_Toggled(object sender, ToggledEventArgs e)
        {
            if (e.Value)
            {
                equipmentDetailViewModel.SecondHand = true;
            }
            else
            {
                equipmentDetailViewModel.SecondHand = false;
            }
            // Both on and off flag the record as changed.
            equipmentDetailViewModel.IsModified = true;
        }
    }
}
