/*
 * Builds the page's basic-info section in code and binds each control by name to a property of the
 * page's binding context, with names taken via nameof from EquipmentDetailViewModel. ApplyBindings
 * fills BasicInfoFrame with a vertical stack of display labels, a repeated operator list and a
 * switch. It then wires the two buttons' commands and enabled state. The frame's content inherits
 * the frame's BindingContext, so the fields show values only once that context holds the matching
 * properties.
 */
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using QuadaFen.ViewModels;

namespace QuadaFen.Views
{
    public partial class BasicInfoPage : ContentPage
    {
        private void ApplyBindings()
        {
            var operatorList = new StackLayout();
            // Each item in the operator collection gets its own label, and the "." path binds the
            // label's text to the item itself rather than to one of its properties.
            BindableLayout.SetItemTemplate(operatorList, new DataTemplate(() =>
            {
                var operatorLabel = new Label();
                operatorLabel.SetBinding(Label.TextProperty, ".");
                return operatorLabel;
            }));
            // BindableLayout creates one child label per element of the Operator collection.
            operatorList.SetBinding(BindableLayout.ItemsSourceProperty, nameof(EquipmentDetailViewModel.Operator));

            var secondHandSwitch = new Switch();
            // Switch.IsToggled binds two-way by default, so toggling the switch writes back to
            // SecondHand.
            secondHandSwitch.SetBinding(Switch.IsToggledProperty, nameof(EquipmentDetailViewModel.SecondHand));

            // The order of Children is the on-screen order, and assigning Content replaces
            // anything the frame held before.
            BasicInfoFrame.Content = new StackLayout
            {
                Children =
                {
                    CreateValueLabel(nameof(EquipmentDetailViewModel.DealerName)),
                    CreateValueLabel(nameof(EquipmentDetailViewModel.SerialNumber)),
                    CreateValueLabel(nameof(EquipmentDetailViewModel.Model)),
                    CreateValueLabel(nameof(EquipmentDetailViewModel.NameNote)),
                    CreateValueLabel(nameof(EquipmentDetailViewModel.EquipmentType)),
                    CreateValueLabel(nameof(EquipmentDetailViewModel.OrderType)),
                    CreateValueLabel(nameof(EquipmentDetailViewModel.PurchasingDate)),
                    operatorList,
                    CreateValueLabel(nameof(EquipmentDetailViewModel.Country)),
                    CreateValueLabel(nameof(EquipmentDetailViewModel.PostalCode)),
                    CreateValueLabel(nameof(EquipmentDetailViewModel.Address)),
                    CreateValueLabel(nameof(EquipmentDetailViewModel.Industry)),
                    secondHandSwitch,
                    CreateValueLabel(nameof(EquipmentDetailViewModel.PreviousDealer)),
                    CreateValueLabel(nameof(EquipmentDetailViewModel.LastEditedBy)),
                    CreateValueLabel(nameof(EquipmentDetailViewModel.LastEditedTime)),
                    CreateValueLabel(nameof(EquipmentDetailViewModel.WarrantyDate))
                }
            };

            UnbindButton.SetBinding(Button.CommandProperty, nameof(EquipmentDetailViewModel.UnbindCommand));
            // Both buttons bind IsEnabled to the same IsButtonEnabled property, so they are
            // enabled and disabled together.
            UnbindButton.SetBinding(IsEnabledProperty, nameof(EquipmentDetailViewModel.IsButtonEnabled));

            UpdateButton.SetBinding(Button.CommandProperty, nameof(EquipmentDetailViewModel.UpdateCommand));
            UpdateButton.SetBinding(IsEnabledProperty, nameof(EquipmentDetailViewModel.IsButtonEnabled));
        }

        /// <summary>
        /// The path is a property name on the inherited binding context.
        /// </summary>
        private static Label CreateValueLabel(string path)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, path);
            return label;
        }
    }
}
