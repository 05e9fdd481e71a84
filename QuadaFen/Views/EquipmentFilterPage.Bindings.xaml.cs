/*
 * Binds the filter popup's controls to its view model by property name: three tappable labels show
 * the chosen dealer, model and location and run selection commands, and two entries edit the hour
 * range.
 */
using Xamarin.Forms;
using QuadaFen.ViewModels;

namespace QuadaFen.Views
{
    public partial class EquipmentFilterPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Layout bindings to the view model

        /// <summary>
        /// Paths have no explicit source, so they resolve against the page's binding context; each
        /// call adds a fresh recognizer to each label.
        /// </summary>
        void ApplyFilterBindings()
        {
            var dealerTap = new TapGestureRecognizer();
            dealerTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(EquipmentFilterViewModel.SelectDealerCommand));
            DealerLabel.GestureRecognizers.Add(dealerTap);
            DealerLabel.SetBinding(Label.TextProperty, nameof(EquipmentFilterViewModel.DealerName));

            var equipmentModelTap = new TapGestureRecognizer();
            equipmentModelTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(EquipmentFilterViewModel.SelectEquipmentModelCommand));
            EquipmentModelLabel.GestureRecognizers.Add(equipmentModelTap);
            EquipmentModelLabel.SetBinding(Label.TextProperty, nameof(EquipmentFilterViewModel.MachineModelName));

            // Two-way, so typed text flows back into the minimum and maximum hours; the labels
            // above use the default one-way mode.
            totalhourmin.SetBinding(Entry.TextProperty, nameof(EquipmentFilterViewModel.TotalHoursMin), BindingMode.TwoWay);
            totalhourmax.SetBinding(Entry.TextProperty, nameof(EquipmentFilterViewModel.TotalHoursMax), BindingMode.TwoWay);

            var locationTap = new TapGestureRecognizer();
            locationTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(EquipmentFilterViewModel.SelectCountryCommand));
            LocationLabel.GestureRecognizers.Add(locationTap);
            LocationLabel.SetBinding(Label.TextProperty, nameof(EquipmentFilterViewModel.LocationName));
        }

        #endregion
    }
}
