using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using QuadaFen.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FenceAddEquipmentFilterPage : PopupPage
    {

        /// <summary>
        /// Write-only. Assigning the view model as BindingContext lets the code-set bindings below
        /// resolve their paths, and the type taps and colours use it too, so it can be set after
        /// construction.
        /// </summary>
        public FenceCreateFilterViewModel FilterActiveSession
        {
            set
            {
                try
                {
                    this.BindingContext = fenceCreateFilterViewModel = value;
                }
                catch
                {
                }
            }
        }
        public FenceAddEquipmentFilterPage() 
        {
            InitializeComponent();           
            // Runs after InitializeComponent because the named controls are only assigned there;
            // before it they are null.
            ApplyBindings();
        }

        private void ApplyBindings()
        {
            // Two-way, so typing updates the filter's serial number.
            serialNumber.SetBinding(Entry.TextProperty, nameof(FenceCreateFilterViewModel.SerialNumber), BindingMode.TwoWay);

            // Tapping the label runs the view model's model-selection command.
            var selectModelTap = new TapGestureRecognizer();
            selectModelTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(FenceCreateFilterViewModel.SelectEquipmentModelCommand));
            EquipmentModelLabel.GestureRecognizers.Add(selectModelTap);

            EquipmentModelLabel.SetBinding(Label.TextProperty, nameof(FenceCreateFilterViewModel.MachineModelName));
        }

    }
}
