/*
 * Shows a popup where the user picks which equipment kinds a fence filter covers and whether the
 * filter includes or excludes them. The taps edit the passed view model directly. DisplayAsync
 * first waits on PopupHolder.Instance.WaitForPINClosed, then pushes a new page and awaits a task
 * that completes when the page disappears. Each type tap toggles a short code in MachineTypes and
 * then repaints every frame and label from that collection. An empty collection is shown as "All"
 * selected. The returned bool only reports which button closed the popup; by then the view model
 * already holds every change made by the taps.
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
    public partial class FenceAddEquipmentFilterPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// There is one per page instance, and it is completed once in OnDisappearing. DisplayAsync
        /// builds a new page for each call, so each caller awaits its own task.
        /// </summary>
        TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();
        /// <summary>
        /// The buttons set this just before closing, and OnDisappearing reads it. Any close that
        /// does not go through Commit_Clicked leaves it false.
        /// </summary>
        private bool popupResult;

        Task<bool> PopupClosedTask { get { return this._taskCompletionSource.Task; } }

        private FenceCreateFilterViewModel fenceCreateFilterViewModel;        

        /// <summary>
        /// The constructor is private, so pages are created only through DisplayAsync.
        /// ChangeMachineTypeColor must run after InitializeComponent, which creates the named
        /// frames, and after the field is set, because it reads MachineTypes.
        /// </summary>
        FenceAddEquipmentFilterPage(FenceCreateFilterViewModel viewModel)
        {           

            Logger.o.Info("FenceAddEquipmentFilterPage");
            InitializeComponent();            

            // The binding context and the field are the same object, so edits made in code are
            // visible to the XAML bindings.
            BindingContext = this.fenceCreateFilterViewModel = viewModel;
            popupResult = false;

            ChangeMachineTypeColor();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // This completes the task that DisplayAsync is awaiting, using whatever result a
            // button stored before removing the page.
            _taskCompletionSource.SetResult(popupResult);
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            // The result is stored before RemovePageAsync because removing the page triggers
            // OnDisappearing, which reads it.
            popupResult = false;
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        private async void Commit_Clicked(object sender, EventArgs e)
        {
            // This is the only place that sets a true result.
            popupResult = true;
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>
        /// This awaits the full open-and-close cycle. It returns true only when Commit is pressed;
        /// otherwise it returns false.
        /// </summary>
        public static async Task<bool> DisplayAsync(FenceCreateFilterViewModel fenceCreateFilterViewModel)
        {
            await PopupHolder.Instance.WaitForPINClosed();
            FenceAddEquipmentFilterPage popup = new FenceAddEquipmentFilterPage(fenceCreateFilterViewModel) { popupResult = false };
            await PopupNavigation.Instance.PushAsync(popup);
            // The task is completed from OnDisappearing, so this await ends only once the page is
            // removed.
            return await popup.PopupClosedTask;
        }

        /// <summary>
        /// This paints the "All" tile as selected and the four kind tiles as unselected, which is
        /// the look for an empty MachineTypes. Every key must exist in the application resources
        /// and hold a Color, or the lookup or cast throws.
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
        /// This repaints all five tiles from MachineTypes. If the collection is empty, it falls
        /// back to the "All" look; otherwise "All" is unselected and each kind is painted by a
        /// Contains check. For example, with {"MG","WL"}, the MotorGrader and WheelLoader tiles are
        /// selected, while SoilCompactor, TrackTypeTractor and All are not.
        /// </summary>
        private void ChangeMachineTypeColor()
        {
            if (fenceCreateFilterViewModel.MachineTypes.Count == 0)
            {
                InitializeMachineTypeColor();
                return;
            }
           

            EquipmentTypeAllFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBrColor"];
            EquipmentTypeAllFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBgColor"];
            EquipmentTypeAllLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectColor"];

            // These code strings must match the ones added and removed by the tap handlers below,
            // or a tile will not reflect its own tap.
            if (fenceCreateFilterViewModel.MachineTypes.Contains("MG"))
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

            if (fenceCreateFilterViewModel.MachineTypes.Contains("SCOM"))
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

            if (fenceCreateFilterViewModel.MachineTypes.Contains("TTT"))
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

            if (fenceCreateFilterViewModel.MachineTypes.Contains("WL"))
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
        /// Clearing the collection is what "All" means here, so no code is added. The repaint then
        /// calls InitializeMachineTypeColor directly.
        /// </summary>
        private void EquipmentTypeAll_Tapped(object sender, EventArgs e)
        {
            fenceCreateFilterViewModel.MachineTypes.Clear();
            InitializeMachineTypeColor();
        }

        /// <summary>
        /// This toggles "MG": the code is removed if present and added if absent, so it is never
        /// stored twice. Removing the last code empties the collection, and the "All" tile turns
        /// selected again. For example, tapping with {"MG"} gives {}, and the tiles show All.
        /// </summary>
        private void MotorGrader_Tapped(object sender, EventArgs e)
        {
            if (fenceCreateFilterViewModel.MachineTypes.Contains("MG"))
            {
                fenceCreateFilterViewModel.MachineTypes.Remove("MG");
            }
            else
            {
                fenceCreateFilterViewModel.MachineTypes.Add("MG");
            }

            this.ChangeMachineTypeColor();
        }

        /// <summary>
        /// This works like MotorGrader_Tapped, but for the "SCOM" code and the SoilCompactor tile.
        /// </summary>
        private void SoilCompactor_Tapped(object sender, EventArgs e)
        {
            if (fenceCreateFilterViewModel.MachineTypes.Contains("SCOM"))
            {
                fenceCreateFilterViewModel.MachineTypes.Remove("SCOM");
            }
            else
            {
                fenceCreateFilterViewModel.MachineTypes.Add("SCOM");
            }

            this.ChangeMachineTypeColor();
        }

        /// <summary>
        /// This works like MotorGrader_Tapped, but for the "TTT" code and the TrackTypeTractor
        /// tile.
        /// </summary>
        private void TrackTypeTractor_Tapped(object sender, EventArgs e)
        {
            if (fenceCreateFilterViewModel.MachineTypes.Contains("TTT"))
            {
                fenceCreateFilterViewModel.MachineTypes.Remove("TTT");
            }
            else
            {
                fenceCreateFilterViewModel.MachineTypes.Add("TTT");
            }

            this.ChangeMachineTypeColor();
        }

        /// <summary>
        /// This works like MotorGrader_Tapped, but for the "WL" code and the WheelLoader tile.
        /// </summary>
        private void WheelLoader_Tapped(object sender, EventArgs e)
        {
            if (fenceCreateFilterViewModel.MachineTypes.Contains("WL"))
            {
                fenceCreateFilterViewModel.MachineTypes.Remove("WL");
            }
            else
            {
                fenceCreateFilterViewModel.MachineTypes.Add("WL");
            }

            this.ChangeMachineTypeColor();
        }

        /// <summary>
        /// This sets the view model's Contains flag to "Y". Unlike the type taps, it repaints
        /// nothing in code.
        /// </summary>
        private void Include_Tapped(object sender, EventArgs e)
        {
            fenceCreateFilterViewModel.Contains = "Y";
        }

        /// <summary>
        /// This sets Contains to "N", the counterpart of Include_Tapped. Like the type taps, it
        /// takes effect on the view model right away, whichever button later closes the popup.
        /// </summary>
        private void Exclude_Tapped(object sender, EventArgs e)
        {
            fenceCreateFilterViewModel.Contains = "N";
        }
    }
}
