/*
 * Builds the page's layout in code as two grids of one-per-row controls, each bound by property
 * name to the inherited binding context, stacked inside a scroll view.
 */
using QuadaFen.ViewModels;
using Xamarin.Forms;

namespace QuadaFen.Views
{
    public partial class BindRequestDetailPage : ContentPage
    {
        private Grid EquipmentInfoGrid;
        private Grid ApprovalInfoGrid;

        public BindRequestDetailPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            EquipmentInfoGrid = new Grid();
            AddLabelRow(EquipmentInfoGrid, nameof(BindRequestDetailViewModel.Model));
            AddLabelRow(EquipmentInfoGrid, nameof(BindRequestDetailViewModel.SerialNumber));
            AddLabelRow(EquipmentInfoGrid, nameof(BindRequestDetailViewModel.EquipmentType));
            AddLabelRow(EquipmentInfoGrid, nameof(BindRequestDetailViewModel.Dealer));
            AddLabelRow(EquipmentInfoGrid, nameof(BindRequestDetailViewModel.PurchasingDate));
            AddLabelRow(EquipmentInfoGrid, nameof(BindRequestDetailViewModel.Organization));
            AddLabelRow(EquipmentInfoGrid, nameof(BindRequestDetailViewModel.OrderType));
            AddLabelRow(EquipmentInfoGrid, nameof(BindRequestDetailViewModel.Industry));
            AddLabelRow(EquipmentInfoGrid, nameof(BindRequestDetailViewModel.PreviousDealer));
            AddLabelRow(EquipmentInfoGrid, nameof(BindRequestDetailViewModel.NameNote));
            AddSwitchRow(EquipmentInfoGrid, nameof(BindRequestDetailViewModel.BoundStatus));
            AddSwitchRow(EquipmentInfoGrid, nameof(BindRequestDetailViewModel.SecondHand));
            AddLabelRow(EquipmentInfoGrid, nameof(BindRequestDetailViewModel.Applicant));
            AddLabelRow(EquipmentInfoGrid, nameof(BindRequestDetailViewModel.RequestDate));

            ApprovalInfoGrid = new Grid();
            AddLabelRow(ApprovalInfoGrid, nameof(BindRequestDetailViewModel.Organization));
            AddLabelRow(ApprovalInfoGrid, nameof(BindRequestDetailViewModel.Approver));
            AddLabelRow(ApprovalInfoGrid, nameof(BindRequestDetailViewModel.ApprovalDate));
            AddLabelRow(ApprovalInfoGrid, nameof(BindRequestDetailViewModel.ApproverTel));
            AddLabelRow(ApprovalInfoGrid, nameof(BindRequestDetailViewModel.AdministratorTel));
            AddLabelRow(ApprovalInfoGrid, nameof(BindRequestDetailViewModel.ApprovalStatus));
            AddLabelRow(ApprovalInfoGrid, nameof(BindRequestDetailViewModel.Comments));

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children = { EquipmentInfoGrid, ApprovalInfoGrid }
                }
            };
        }

        private static void AddLabelRow(Grid grid, string path)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, path);
            AddRow(grid, label);
        }

        private static void AddSwitchRow(Grid grid, string path)
        {
            // Disabled so the switch only shows the bound value and cannot change it.
            var toggle = new Switch { IsEnabled = false };
            toggle.SetBinding(Switch.IsToggledProperty, path);
            AddRow(grid, toggle);
        }

        private static void AddRow(Grid grid, View view)
        {
            // The count taken before adding is the new row's index; with three rows it lands in
            // row 3.
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(view, 0, row);
        }
    }
}
