/*
 * Builds a scrolling form in code whose controls bind to view-model properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuadaFen.ViewModels;

namespace QuadaFen.Views
{
	public partial class UpdateEquipmentDetailPage : ContentPage
	{
		public UpdateEquipmentDetailPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Stacks the controls one per auto-height grid row, in array order.
		/// </summary>
		private void InitializeComponent()
		{
			var nameNoteEntry = new Entry();
			nameNoteEntry.SetBinding(Entry.TextProperty, nameof(EquipmentDetailViewModel.NameNote), BindingMode.TwoWay);

			var purchasingDatePicker = new DatePicker();
			purchasingDatePicker.SetBinding(DatePicker.DateProperty, nameof(EquipmentDetailViewModel.PurchasingDate), BindingMode.TwoWay);

			var nationPicker = new Picker();
			nationPicker.SetBinding(Picker.ItemsSourceProperty, nameof(EquipmentDetailViewModel.NationList));
			nationPicker.SetBinding(Picker.SelectedItemProperty, nameof(EquipmentDetailViewModel.SelectedNation), BindingMode.TwoWay);

			var postalCodeEntry = new Entry();
			postalCodeEntry.SetBinding(Entry.TextProperty, nameof(EquipmentDetailViewModel.PostalCode), BindingMode.TwoWay);

			var addressEntry = new Entry();
			addressEntry.SetBinding(Entry.TextProperty, nameof(EquipmentDetailViewModel.Address), BindingMode.TwoWay);

			var industryPicker = new Picker();
			industryPicker.SetBinding(Picker.ItemsSourceProperty, nameof(EquipmentDetailViewModel.IndustryList));
			industryPicker.SetBinding(Picker.SelectedItemProperty, nameof(EquipmentDetailViewModel.SelectedIndustry), BindingMode.TwoWay);

			IsSecondHand = new Switch();
			IsSecondHand.SetBinding(Switch.IsToggledProperty, nameof(EquipmentDetailViewModel.SecondHand), BindingMode.TwoWay);
			IsSecondHand.SetBinding(VisualElement.IsEnabledProperty, nameof(EquipmentDetailViewModel.IsSecondhandEnabled));

			var saveButton = new Button();
			saveButton.SetBinding(Button.CommandProperty, nameof(EquipmentDetailViewModel.SaveCommand));
			saveButton.SetBinding(VisualElement.IsEnabledProperty, nameof(EquipmentDetailViewModel.IsButtonEnabled));

			EquipmentDetailGrid = new Grid();
			var rows = new View[]
			{
				nameNoteEntry,
				purchasingDatePicker,
				nationPicker,
				postalCodeEntry,
				addressEntry,
				industryPicker,
				IsSecondHand,
				saveButton
			};
			for (int row = 0; row < rows.Length; row++)
			{
				EquipmentDetailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				EquipmentDetailGrid.Children.Add(rows[row], 0, row);
			}

			Content = new ScrollView { Content = EquipmentDetailGrid };
		}
	}
}
