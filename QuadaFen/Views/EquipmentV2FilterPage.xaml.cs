/*
 * A popup sheet for filtering equipment that edits the given view model in place and tells the
 * caller whether it was closed by the commit button. DisplayAsync first waits on PopupHolder, then
 * pushes a new instance and awaits a TaskCompletionSource that OnDisappearing completes with
 * popupResult. Cancel and Commit set that flag and then remove the page. The machine-type handlers
 * toggle codes in MachineTypes and repaint the frames, with an empty list meaning "All". Other
 * handlers write status, contains and warranty-date values straight to the view model, so those
 * edits are already made whatever result is returned.
 */
using Rg.Plugins.Popup.Services;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentV2FilterPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Each page instance gets its own source, completed exactly once in OnDisappearing.
        /// TaskCompletionSource.SetResult throws if it is called a second time.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();
        /// <summary>
        /// Stays false unless Commit_Clicked runs, so any other way the popup is removed reports
        /// false.
        /// </summary>
        private bool popupResult;
        private readonly EquipmentV2FilterViewModel equipmentFilterViewModel;
        /// <summary>
        /// Private, so pages are only built through DisplayAsync. InitializeComponent must run
        /// before the named controls are used, and the view model field must be assigned before
        /// ChangeMachineTypeColor reads MachineTypes.
        /// </summary>
        private EquipmentV2FilterPage(EquipmentV2FilterViewModel viewModel)
        {
            Logger.o.Info("EquipmentFilterPage");
            InitializeComponent();
            BindingContext = equipmentFilterViewModel = viewModel;
            popupResult = false;
            ChangeMachineTypeColor();
            totalhourmin.TextChanged += Entry_TextChanged;
            totalhourmax.TextChanged += Entry_TextChanged;
        }

        /// <summary>
        /// Keeps the hour entries integer-only. Cleared text becomes "0", and that change fires
        /// this handler again with "0", which parses, so it does not loop. Text that fails
        /// Int32.TryParse is reverted: after "12", typing "12a" or an out-of-range "99999999999"
        /// restores "12". TryParse does accept a leading sign, so "-5" stays.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue == null || String.IsNullOrEmpty(e.NewTextValue.ToString()) || e.NewTextValue == "")
            {
                ((Entry)sender).Text = "0";
                return;
            }
            if (!Int32.TryParse(e.NewTextValue, out int result))
            {
                ((Entry)sender).Text = e.OldTextValue;
            }
        }

        /// <summary>
        /// Completing the task here resumes the caller awaiting DisplayAsync, however the page left
        /// the screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _taskCompletionSource.SetResult(popupResult);
        }
        /// <summary>
        /// The flag is set before RemovePageAsync because removal leads to OnDisappearing, which
        /// reads it.
        /// </summary>
        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            popupResult = false;
            await PopupNavigation.Instance.RemovePageAsync(this);
        }
        /// <summary>
        /// Same order as cancel: set true first so OnDisappearing reports a commit.
        /// </summary>
        private async void Commit_Clicked(object sender, EventArgs e)
        {
            popupResult = true;
            await PopupNavigation.Instance.RemovePageAsync(this);
        }
        /// <summary>
        /// Waits on PopupHolder.Instance.WaitForPINClosed before pushing. The returned task
        /// finishes only when the page disappears, not when PushAsync returns. The view model is
        /// shared, so the caller sees all edits whether the result is true or false.
        /// </summary>
        public static async Task<bool> DisplayAsync(EquipmentV2FilterViewModel equipmentV2FilterViewModel)
        {
            await PopupHolder.Instance.WaitForPINClosed();
            var popup = new EquipmentV2FilterPage(equipmentV2FilterViewModel);
            popup.popupResult = false;
            await PopupNavigation.Instance.PushAsync(popup);
            return await popup.PopupClosedTask;
        }
        /// <summary>
        /// Exposes the completion task so DisplayAsync can await the close without touching the
        /// source directly.
        /// </summary>
        Task<bool> PopupClosedTask
        {
            get => _taskCompletionSource.Task;
        }
        /// <summary>
        /// Paints the "All" frame with the selected resources and the four machine-type frames with
        /// the unselected ones. Each key must be in Application.Current.Resources and hold a Color,
        /// or the lookup or cast throws.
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
        /// Repaints from MachineTypes. An empty list hands off to InitializeMachineTypeColor so
        /// "All" looks selected. Otherwise "All" is unselected and each type frame follows its
        /// code. For example, with ["MG","WL"] the motor grader and wheel loader frames are
        /// selected, and the soil compactor and track-type tractor frames are not.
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
        /// <summary>
        /// Choosing "All" empties the type list, which is the same state ChangeMachineTypeColor
        /// treats as "All".
        /// </summary>
        private void EquipmentTypeAll_Tapped(object sender, EventArgs e)
        {
            equipmentFilterViewModel.MachineTypes.Clear();
            InitializeMachineTypeColor();
        }
        /// <summary>
        /// Toggles "MG": removed if present, added otherwise, so these handlers never add a
        /// duplicate. Removing the last code, as from ["MG"], leaves the list empty, and the
        /// repaint then falls back to "All".
        /// </summary>
        private void MotorGrader_Tapped(object sender, EventArgs e)
        {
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
        /// <summary>
        /// Same toggle-and-repaint pattern for the "SCOM" code.
        /// </summary>
        private void SoilCompactor_Tapped(object sender, EventArgs e)
        {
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
        /// <summary>
        /// Same toggle-and-repaint pattern for the "TTT" code.
        /// </summary>
        private void TrackTypeTractor_Tapped(object sender, EventArgs e)
        {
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
        /// <summary>
        /// Same toggle-and-repaint pattern for the "WL" code.
        /// </summary>
        private void WheelLoader_Tapped(object sender, EventArgs e)
        {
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
        /// <summary>
        /// Status is a single value: "" for All here, "Y" for Online and "N" for Others in the next
        /// two handlers. No colors are repainted by these handlers.
        /// </summary>
        private void EquipmentStatusAll_Tapped(object sender, EventArgs e)
        {
            equipmentFilterViewModel.Status = "";
        }
        private void EquipmentStatusOnline_Tapped(object sender, EventArgs e)
        {
            equipmentFilterViewModel.Status = "Y";
        }
        private void EquipmentStatusOthers_Tapped(object sender, EventArgs e)
        {
            equipmentFilterViewModel.Status = "N";
        }
        /// <summary>
        /// Contains takes "Y" here and "N" in Exclude_Tapped.
        /// </summary>
        private void Include_Tapped(object sender, EventArgs e)
        {
            equipmentFilterViewModel.Contains = "Y";
        }
        private void Exclude_Tapped(object sender, EventArgs e)
        {
            equipmentFilterViewModel.Contains = "N";
        }
        /// <summary>
        /// Clears both dates on the view model, then resets each DatePicker with ClearValue.
        /// DatePicker.Date is a non-nullable DateTime and cannot show null, so ClearValue returns
        /// it to the property's default value.
        /// </summary>
        private async void Reset_Tapped(object sender, EventArgs e)
        {
            equipmentFilterViewModel.WarrantyStartDate = null;
            equipmentFilterViewModel.WarrantyEndDate = null;
            WarrantyStartDate.ClearValue(DatePicker.DateProperty);
            WarrantyEndDate.ClearValue(DatePicker.DateProperty);
        }
    }
}
