/*
 * Popup filter form whose entry and two labels are bound in code, by property name, to a filter
 * view model, so tapping either label runs one of its selection commands while the label text
 * follows a name property.
 */
using Rg.Plugins.Popup.Pages;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FaultAlertFilterPage : PopupPage
	{
        public FaultAlertFilterPage ()
		{
			InitializeComponent ();
			// Must follow InitializeComponent, which assigns the named elements; before it they
			// are null.
			ApplyBindings ();
		}

		private void ApplyBindings ()
		{
			serialNumber.SetBinding (Entry.TextProperty, nameof (FaultAlertFilterViewModel.SerialNumber));

			// Labels take no taps themselves, so each gets a recognizer whose command is bound to
			// the view model.
			var dealerTap = new TapGestureRecognizer ();
			dealerTap.SetBinding (TapGestureRecognizer.CommandProperty, nameof (FaultAlertFilterViewModel.SelectDealerCommand));
			DealerLabel.GestureRecognizers.Add (dealerTap);
			DealerLabel.SetBinding (Label.TextProperty, nameof (FaultAlertFilterViewModel.UserName));

			var equipmentModelTap = new TapGestureRecognizer ();
			equipmentModelTap.SetBinding (TapGestureRecognizer.CommandProperty, nameof (FaultAlertFilterViewModel.SelectEquipmentModelCommand));
			EquipmentModelLabel.GestureRecognizers.Add (equipmentModelTap);
			EquipmentModelLabel.SetBinding (Label.TextProperty, nameof (FaultAlertFilterViewModel.MachineModelName));
		}
	}
}
