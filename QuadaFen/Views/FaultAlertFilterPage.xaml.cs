/*
 * Shows a popup where the user picks machine types for a fault alert filter, and reports whether
 * they committed. DisplayAsync waits for PopupHolder's WaitForPINClosed, pushes a new page bound
 * to the given view model, and then awaits a task that OnDisappearing completes with popupResult.
 * Cancel and Commit set popupResult before removing the page. Each type tap adds or removes a code
 * in the view model's MachineTypes collection in place and then repaints the tiles. Nothing here
 * restores the collection on cancel, so those edits stay in the view model either way. An empty
 * collection is shown as the All tile selected.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaultAlertFilterPage : PopupPage
    {
        /// <summary>
        /// Created once per instance, whichever constructor builds it, so each popup completes its
        /// own task exactly once.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();
        /// <summary>
        /// Stays false unless Commit_Clicked sets it. It is read only when the page disappears, so
        /// any removal of the page other than through Commit resolves DisplayAsync with false.
        /// </summary>
        private bool popupResult = false;
        /// <summary>
        /// The same view model is passed in by the caller and set as BindingContext. Its
        /// MachineTypes collection is both the selection state and the source the tile colours are
        /// painted from.
        /// </summary>
        private readonly FaultAlertFilterViewModel equipmentFilterViewModel;
        /// <summary>
        /// DisplayAsync awaits this task. It finishes when OnDisappearing calls SetResult.
        /// </summary>
        private Task<bool> PopupClosedTask => this._taskCompletionSource.Task;
        
        /// <summary>
        /// Private, so pages are only built through DisplayAsync. The view model must be assigned
        /// before ChangeMachineTypeColor runs, because that method reads MachineTypes. The tiles
        /// therefore open showing whatever selection the view model already holds.
        /// </summary>
        private FaultAlertFilterPage(FaultAlertFilterViewModel viewModel)
        {
            Logger.o.Info("Equipmentv2FilterPage");
            InitializeComponent();
            
            this.BindingContext = equipmentFilterViewModel = viewModel;
            popupResult = false;
            
            ChangeMachineTypeColor();
        }
        
        /// <summary>
        /// Completes the popup's task whenever the page leaves the screen, whichever path removed
        /// it.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
            // The handlers assign popupResult before calling RemovePageAsync, so the value is
            // already final when it is read here.
            _taskCompletionSource.SetResult(this.popupResult);
        }
        
        /// <summary>
        /// Records a negative result and then closes the page. Any type taps made before cancelling
        /// remain in MachineTypes.
        /// </summary>
        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            popupResult = false;
            await PopupNavigation.Instance.RemovePageAsync(this);
        }
        
        /// <summary>
        /// Records a positive result and then closes the page. The selection itself already lives
        /// in the view model.
        /// </summary>
        private async void Commit_Clicked(object sender, EventArgs e)
        {
            popupResult = true;
            await PopupNavigation.Instance.RemovePageAsync(this);
        }
        
        /// <summary>
        /// Returns true only if the user pressed Commit. The caller reads the chosen codes from the
        /// view model it passed in.
        /// </summary>
        public static async Task<bool> DisplayAsync(FaultAlertFilterViewModel equipmentFilterViewModel)
        {
            // The new popup is not pushed until PopupHolder's WaitForPINClosed completes.
            await PopupHolder.Instance.WaitForPINClosed();
            
            FaultAlertFilterPage popup = new FaultAlertFilterPage(equipmentFilterViewModel);
            popup.popupResult = false;
            await PopupNavigation.Instance.PushAsync(popup);
            // Control returns here only after the page disappears and OnDisappearing sets the
            // result.
            return await popup.PopupClosedTask;
        }
        
        /// <summary>
        /// Paints the "no filter" state: the All tile uses the selected resources, and the four
        /// type tiles use the unselected ones. All colours are looked up from application resources
        /// by key, so each key must exist there.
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
        /// Repaints every tile from the current contents of MachineTypes. For example, with
        /// {"MG","WL"}, All is unselected, MotorGrader and WheelLoader are selected, and
        /// SoilCompactor and TrackTypeTractor are unselected. An empty collection goes to
        /// InitializeMachineTypeColor instead.
        /// </summary>
        private void ChangeMachineTypeColor()
        {
            if (equipmentFilterViewModel.MachineTypes.Count==0)
            {
                InitializeMachineTypeColor();
                return;
            }
            
            // With at least one code present, All is always shown unselected.
            EquipmentTypeAllFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBrColor"];
            EquipmentTypeAllFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBgColor"];
            EquipmentTypeAllLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectColor"];

            // Each tile is set explicitly in both branches, so a tile deselected by a tap is
            // repainted rather than left with its old colour.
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
        /// Clears every code, which means no type filter, and paints that state directly.
        /// </summary>
        private void EquipmentTypeAll_Tapped(object sender, EventArgs e)
        {
            equipmentFilterViewModel.MachineTypes.Clear();
            InitializeMachineTypeColor();
        }

        /// <summary>
        /// Toggles the "MG" code, so two taps leave the collection as it was. Removing the last
        /// remaining code leaves it empty, and ChangeMachineTypeColor then shows All as selected.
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
        /// Same toggle-and-repaint pattern as MotorGrader_Tapped, for the "SCOM" code.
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
        /// Same toggle-and-repaint pattern, for the "TTT" code.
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
        /// Same toggle-and-repaint pattern, for the "WL" code.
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

        private void Include_Tapped(object sender, EventArgs e)
        {

        }

        private void Exclude_Tapped(object sender, EventArgs e)
        {

        }
    }
}
