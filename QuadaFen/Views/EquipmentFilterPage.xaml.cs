/*
 * Shows a popup filter for equipment that edits a shared view model in place and returns whether
 * the user committed. DisplayAsync first waits on PopupHolder, then builds the page, pushes it,
 * and awaits a task that OnDisappearing completes with popupResult. Tapping a machine type toggles
 * its code in the view model's MachineTypes collection and repaints every type tile. An empty
 * collection means "all types". The status taps write "", "Y" or "N". The two hour entries are
 * kept to integer text. Edits land on the view model as they happen, so the returned bool only
 * reports which button closed the popup.
 */
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentFilterPage : PopupPage
    {
        /// <summary>
        /// Created once per page instance. DisplayAsync awaits its Task until OnDisappearing
        /// supplies the result.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;
        private Task<bool> PopupClosedTask => _taskCompletionSource.Task;
        /// <summary>
        /// Starts false. Only Commit_Clicked sets it true, so any other way of closing the popup
        /// reports false.
        /// </summary>
        private bool popupResult;
        private readonly EquipmentFilterViewModel equipmentFilterViewModel;

        /// <summary>
        /// Private so that pages are only built through DisplayAsync, which is what awaits the
        /// result.
        /// </summary>
        private EquipmentFilterPage(EquipmentFilterViewModel viewModel)
        {
            // Created before anything else so PopupClosedTask is valid as soon as the page exists.
            _taskCompletionSource = new TaskCompletionSource<bool>();
            Logger.o.Info("EquipmentFilterPage");
            InitializeComponent();
            ApplyFilterBindings();
            // The view model must be stored before ChangeMachineTypeColor runs, because that
            // method reads MachineTypes to paint the tiles.
            BindingContext = equipmentFilterViewModel = viewModel;
            popupResult = false;
            // Paints the tiles to match the selection already held in the view model. For example,
            // a reopened filter with {"WL"} shows only the wheel loader tile as selected.
            ChangeMachineTypeColor();
            totalhourmin.TextChanged += Entry_TextChanged;
            totalhourmax.TextChanged += Entry_TextChanged;
        }

        /// <summary>
        /// Keeps the min and max hour entries numeric. Setting Text here raises TextChanged again,
        /// and both replacement values pass the checks on that second call.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing an entry puts "0" in it, so the field is never left blank.
            if (e.NewTextValue == null || string.IsNullOrEmpty(e.NewTextValue.ToString()) || e.NewTextValue == "")
            {
                ((Entry)sender).Text = "0";
                return;
            }
            int result;
            // Any text int.TryParse rejects is rolled back to the previous text. For example,
            // typing "12a" after "12" restores "12". A leading minus, as in "-5", parses and is
            // kept.
            if (!int.TryParse(e.NewTextValue, out result))
            {
                ((Entry)sender).Text = e.OldTextValue;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Completes the task that DisplayAsync is awaiting, handing back whatever popupResult
            // held when the page left the screen.
            _taskCompletionSource.SetResult(popupResult);
        }

        private async void Cancel_Clicked(object sender, System.EventArgs e)
        {
            // The result is set before the removal because removing the page triggers
            // OnDisappearing, which reads popupResult.
            popupResult = false;
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        private async void Commit_Clicked(object sender, System.EventArgs e)
        {
            // Marks the close as a commit before removal so OnDisappearing reports true.
            popupResult = true;
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        public static async Task<bool> DisplayAsync(EquipmentFilterViewModel equipmentFilterViewModel)
        {
            // Waits on PopupHolder before pushing this popup.
            await PopupHolder.Instance.WaitForPINClosed();
            var popup = new EquipmentFilterPage(equipmentFilterViewModel);
            await PopupNavigation.Instance.PushAsync(popup);
            // Resumes only after the page has disappeared, yielding true for Commit and false
            // otherwise.
            return await popup.PopupClosedTask;
        }

        /// <summary>
        /// Paints the "all types" state: the All tile uses the select colours and the four machine
        /// tiles use the unselect colours.
        /// </summary>
        private void InitializeMachineTypeColor()
        {
            EquipmentTypeAllFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterSelectBrColor"];
            EquipmentTypeAllFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterSelectBgColor"];
            EquipmentTypeAllLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterSelectColor"];

            MotorGraderFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBrColor"];
            MotorGraderFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBgColor"];
            MotorGraderLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectColor"];

            SoilCompactorFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBrColor"];
            SoilCompactorFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBgColor"];
            SoilCompactorLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectColor"];

            TrackTypeTractorFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBrColor"];
            TrackTypeTractorFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBgColor"];
            TrackTypeTractorLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectColor"];

            WheelLoaderFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBrColor"];
            WheelLoaderFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBgColor"];
            WheelLoaderLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectColor"];
        }

        /// <summary>
        /// Repaints all type tiles from MachineTypes. An empty collection falls back to the All
        /// state. Otherwise All is shown unselected and each tile is selected only if its code is
        /// present. For example, {"MG","TTT"} highlights the motor grader and track-type tractor
        /// tiles and dims soil compactor and wheel loader.
        /// </summary>
        private void ChangeMachineTypeColor()
        {
            if (equipmentFilterViewModel.MachineTypes.Count == 0)
            {
                InitializeMachineTypeColor();
                return;
            }
            EquipmentTypeAllFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBrColor"];
            EquipmentTypeAllFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBgColor"];
            EquipmentTypeAllLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectColor"];

            if (equipmentFilterViewModel.MachineTypes.Contains("MG"))
            {
                MotorGraderFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterSelectBrColor"];
                MotorGraderFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterSelectBgColor"];
                MotorGraderLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterSelectColor"];
            }
            else
            {
                MotorGraderFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBrColor"];
                MotorGraderFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBgColor"];
                MotorGraderLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectColor"];
            }

            if (equipmentFilterViewModel.MachineTypes.Contains("SCOM"))
            {
                SoilCompactorFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterSelectBrColor"];
                SoilCompactorFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterSelectBgColor"];
                SoilCompactorLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterSelectColor"];
            }
            else
            {
                SoilCompactorFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBrColor"];
                SoilCompactorFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBgColor"];
                SoilCompactorLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectColor"];
            }

            if (equipmentFilterViewModel.MachineTypes.Contains("TTT"))
            {
                TrackTypeTractorFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterSelectBrColor"];
                TrackTypeTractorFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterSelectBgColor"];
                TrackTypeTractorLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterSelectColor"];
            }
            else
            {
                TrackTypeTractorFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBrColor"];
                TrackTypeTractorFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBgColor"];
                TrackTypeTractorLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectColor"];
            }

            if (equipmentFilterViewModel.MachineTypes.Contains("WL"))
            {
                WheelLoaderFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterSelectBrColor"];
                WheelLoaderFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterSelectBgColor"];
                WheelLoaderLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterSelectColor"];
            }
            else
            {
                WheelLoaderFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBrColor"];
                WheelLoaderFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBgColor"];
                WheelLoaderLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectColor"];
            }
        }

        private void EquipmentTypeAll_Tapped(object sender, System.EventArgs e)
        {
            // Emptying the collection is how "all types" is expressed, so no codes are added here.
            equipmentFilterViewModel.MachineTypes.Clear();
            InitializeMachineTypeColor();
        }

        private void MotorGrader_Tapped(object sender, System.EventArgs e)
        {
            // Toggles the code, so repeated taps alternate between adding and removing it.
            // Removing the last code leaves the collection empty, and ChangeMachineTypeColor then
            // shows the All state.
            if (equipmentFilterViewModel.MachineTypes.Contains("MG"))
            {
                equipmentFilterViewModel.MachineTypes.Remove("MG");
            }
            else
            {
                equipmentFilterViewModel.MachineTypes.Add("MG");
            }
            ChangeMachineTypeColor();
        }

        private void SoilCompactor_Tapped(object sender, System.EventArgs e)
        {
            // Same toggle as the motor grader handler, using the "SCOM" code.
            if (equipmentFilterViewModel.MachineTypes.Contains("SCOM"))
            {
                equipmentFilterViewModel.MachineTypes.Remove("SCOM");
            }
            else
            {
                equipmentFilterViewModel.MachineTypes.Add("SCOM");
            }
            ChangeMachineTypeColor();
        }

        private void TrackTypeTractor_Tapped(object sender, System.EventArgs e)
        {
            // Same toggle pattern, using the "TTT" code.
            if (equipmentFilterViewModel.MachineTypes.Contains("TTT"))
            {
                equipmentFilterViewModel.MachineTypes.Remove("TTT");
            }
            else
            {
                equipmentFilterViewModel.MachineTypes.Add("TTT");
            }
            ChangeMachineTypeColor();

        }

        private void WheelLoader_Tapped(object sender, System.EventArgs e)
        {
            // Same toggle pattern, using the "WL" code.
            if (equipmentFilterViewModel.MachineTypes.Contains("WL"))
            {
                equipmentFilterViewModel.MachineTypes.Remove("WL");
            }
            else
            {
                equipmentFilterViewModel.MachineTypes.Add("WL");
            }
            ChangeMachineTypeColor();
        }

        private void EquipmentStatusAll_Tapped(object sender, System.EventArgs e)
        {
            // An empty status string stands for all statuses, alongside "Y" and "N" in the two
            // handlers below. No tile colours are changed here.
            equipmentFilterViewModel.Status = "";
        }

        private void EquipmentStatusOnline_Tapped(object sender, System.EventArgs e)
        {
            // Selects online status with "Y".
            equipmentFilterViewModel.Status = "Y";
        }

        private void EquipmentStatusOthers_Tapped(object sender, System.EventArgs e)
        {
            // Selects the remaining statuses with "N".
            equipmentFilterViewModel.Status = "N";
        }
    }
}
