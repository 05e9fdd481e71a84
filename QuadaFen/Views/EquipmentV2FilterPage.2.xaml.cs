/*
 * Connects every filter control on this popup to the view model passed to the constructor, through
 * bindings built in code. Entries and date pickers are bound two-way, so edits flow back to the
 * view model, and the three labels get a command binding and a text binding each. After the
 * bindings are made, the pickers' starting dates are parsed from the view model's warranty date
 * strings.
 */
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Globalization;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentV2FilterPage : PopupPage
    {
        /// <summary>
        /// The view model is the source of every binding but is not stored in a field, so the page
        /// only reaches it through those bindings.
        /// </summary>
        public EquipmentV2FilterPage(EquipmentV2FilterViewModel filterViewModel)
		{

			// Must run before any binding, because it creates the named controls used below;
			// before it they are null and SetBinding would throw.
			InitializeComponent();
			// nameof keeps the path in step with the property name, so renaming the property also
			// renames the path.
			serialNumber.SetBinding(Entry.TextProperty, new Binding(
				source: filterViewModel,
				path: $"{nameof(filterViewModel.SerialNumber)}",
				mode: BindingMode.TwoWay
			));
			DealerLabel.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
				source: filterViewModel,
				path: $"{nameof(filterViewModel.SelectDealerCommand)}"
			));
			DealerLabel.SetBinding(Label.TextProperty, new Binding(
				source: filterViewModel,
				path: $"{nameof(filterViewModel.DealerName)}",
				mode: BindingMode.TwoWay
			));
			EquipmentModelLabel.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
				source: filterViewModel,
				path: $"{nameof(filterViewModel.SelectEquipmentModelCommand)}"
			));
			EquipmentModelLabel.SetBinding(Label.TextProperty, new Binding(
				source: filterViewModel,
				path: $"{nameof(filterViewModel.MachineModelName)}",
				mode: BindingMode.TwoWay
			));
			// Minimum and maximum hours are bound separately; nothing here checks that the minimum
			// is at most the maximum.
			totalhourmin.SetBinding(Entry.TextProperty, new Binding(
				source: filterViewModel,
				path: $"{nameof(filterViewModel.TotalHoursMin)}",
				mode: BindingMode.TwoWay
			));
			totalhourmax.SetBinding(Entry.TextProperty, new Binding(
				source: filterViewModel,
				path: $"{nameof(filterViewModel.TotalHoursMax)}",
				mode: BindingMode.TwoWay
			));
			LocationLabel.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
				source: filterViewModel,
				path: $"{nameof(filterViewModel.SelectCountryCommand)}"
				));
			LocationLabel.SetBinding(Label.TextProperty, new Binding(
				source: filterViewModel,
				path: $"{nameof(filterViewModel.LocationName)}",
				mode: BindingMode.TwoWay
				));
			WarrantyStartDate.SetBinding(DatePicker.DateProperty, new Binding(
				source: filterViewModel,
				path: $"{nameof(filterViewModel.WarrantyStartDate)}",
				mode: BindingMode.TwoWay
			));
			WarrantyEndDate.SetBinding(DatePicker.DateProperty, new Binding(
				source: filterViewModel,
				path: $"{nameof(filterViewModel.WarrantyEndDate)}",
				mode: BindingMode.TwoWay
			));
			var culture = new System.Globalization.CultureInfo("en-US");
			// The pickers start at the view model's warranty dates, which are strings, so they are
			// parsed with a fixed en-US culture rather than the device culture. A date that Reset
			// has cleared (null) leaves its picker as it is; unparseable text throws
			// FormatException, which stops the page from being built.
			if (filterViewModel.WarrantyStartDate != null)
				WarrantyStartDate.Date = DateTime.Parse(filterViewModel.WarrantyStartDate, culture);
			// Each date is checked on its own, so one picker can be set while the other keeps its
			// default date.
			if (filterViewModel.WarrantyEndDate != null)
				WarrantyEndDate.Date = DateTime.Parse(filterViewModel.WarrantyEndDate, culture);
			
		}

    }
}
