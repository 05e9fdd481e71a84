/*
 * A popup lets the user pick machine-type codes to filter a list, and reports whether the choice
 * was committed or cancelled. Callers await DisplayAsync. It waits on the popup holder, pushes a
 * new page instance, and then awaits a task that completes when the page disappears. The Cancel
 * and Commit buttons set a result flag and remove the page, and OnDisappearing completes the task
 * with that flag. The tap handlers change codes directly in the view model's MachineTypes
 * collection and repaint the frames, so those changes stay in the view model whichever button
 * closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuadaFen.ViewModels;
using Rg.Plugins.Popup.Pages;

namespace QuadaFen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FenceListFilterPage : PopupPage
    {
        /// <summary>
        /// Created for each page in the constructor. Its task is what DisplayAsync hands back to
        /// the caller, and it is completed from OnDisappearing.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;
        private Task<bool> PopupClosedTask => _taskCompletionSource.Task;
        /// <summary>
        /// The value given to the task when the page disappears. It becomes true only in
        /// Commit_Clicked, so any removal that doesn't pass through that handler leaves it false.
        /// </summary>
        private new bool popupResult;
        /// <summary>
        /// The same object the caller passed to DisplayAsync. The tap handlers edit its
        /// MachineTypes in place, and the caller reads the selection from there.
        /// </summary>
        private readonly FenceListFilterViewModel viewModel;
        /// <summary>
        /// Private, so a page is made only through DisplayAsync, which is what pushes it and awaits
        /// its task.
        /// </summary>
        private FenceListFilterPage(FenceListFilterViewModel _viewModel)
        {
            _taskCompletionSource = new TaskCompletionSource<bool>();
            Util.Logger.o.Info("Equipmentv2FilterPage");
            InitializeComponent();
            BindingContext = viewModel = _viewModel;
            popupResult = false;
            // Runs after InitializeComponent has created the named frames and labels and after the
            // view model is assigned, because the repaint reads both.
            ChangeMachineTypeColor();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Completes the task awaited in DisplayAsync with the flag that the closing button
            // set. Both click handlers assign the flag before calling RemovePageAsync, so the
            // value is already in place when this runs.
            _taskCompletionSource.SetResult(popupResult);
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            // Set before removal because removal is what triggers OnDisappearing, which reads this
            // flag.
            popupResult = false;
            await PopupNavigation.Instance.RemovePageAsync(this);
           
        }
        private async void Commit_Clicked(object sender, EventArgs e)
        {
            // The only place the result becomes true. It has to precede RemovePageAsync for the
            // same reason as in Cancel_Clicked.
            popupResult = true;
            await PopupNavigation.Instance.RemovePageAsync(this);
         
        }
        /// <summary>
        /// Returns true when the user pressed Commit and false otherwise. The chosen codes are not
        /// returned here; they are found in the viewModel the caller supplied.
        /// </summary>
        public static async Task<bool> DisplayAsync(FenceListFilterViewModel viewModel)
        {
            await Services.PopupHolder.Instance.WaitForPINClosed();//如果推播畫面有秀出，則等推播畫面取消，否則會彈跳兩次
            // The initializer repeats the false that the constructor already set.
            var popup = new FenceListFilterPage(viewModel)
            {
                popupResult = false,
            };
            await PopupNavigation.Instance.PushAsync(popup);
            // Resolves when OnDisappearing runs, not when PushAsync finishes, so the caller stays
            // suspended for as long as the popup is open.
            return await popup.PopupClosedTask;
        }

        /// <summary>
        /// Paints the "all" state: the All frame and label get the select colours, and each of the
        /// four machine frames and labels gets the unselect colours.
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
        /// Repaints all five options from MachineTypes, and an empty collection counts as "all".
        /// For example, starting empty, tapping the motor grader adds "MG" and the count becomes 1.
        /// All then turns unselected, MG turns selected and the other three stay unselected.
        /// Tapping it again removes "MG", the count drops to 0, and the all-selected state comes
        /// back.
        /// </summary>
        private void ChangeMachineTypeColor()
        {
            if (viewModel.MachineTypes.Count == 0)
            {
                InitializeMachineTypeColor();
            }
            else
            {
                // With at least one code chosen, All is always painted as unselected.
                EquipmentTypeAllFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBrColor"];
                EquipmentTypeAllFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBgColor"];
                EquipmentTypeAllLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectColor"];
                // Each of the four machines is checked on its own, so any mix of codes can be
                // highlighted at the same time.
                if (viewModel.MachineTypes.Contains("MG"))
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
                if (viewModel.MachineTypes.Contains("SCOM"))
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
                if (viewModel.MachineTypes.Contains("TTT"))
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
                if (viewModel.MachineTypes.Contains("WL"))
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
        }
        /// <summary>
        /// Choosing All clears the codes rather than adding one, so an empty collection is how this
        /// page expresses "no machine-type filter".
        /// </summary>
        private void EquipmentTypeAll_Tapped(object sender, EventArgs e)
        {
            viewModel.MachineTypes.Clear();
            InitializeMachineTypeColor();
        }

        /// <summary>
        /// Toggles "MG": it is removed when present and added otherwise, so this handler never adds
        /// a second copy. The frames are then repainted from the updated collection.
        /// </summary>
        private void MotorGrader_Tapped(object sender, EventArgs e)
        {
            if (viewModel.MachineTypes.Contains("MG"))
            {
                viewModel.MachineTypes.Remove("MG");
            }
            else
            {
                viewModel.MachineTypes.Add("MG");
            }
            ChangeMachineTypeColor();
        }

        /// <summary>
        /// Same toggle-and-repaint as the motor grader, using the "SCOM" code.
        /// </summary>
        private void SoilCompactor_Tapped(object sender, EventArgs e)
        {
            if (viewModel.MachineTypes.Contains("SCOM"))
            {
                viewModel.MachineTypes.Remove("SCOM");
            }
            else
            {
                viewModel.MachineTypes.Add("SCOM");
            }
            ChangeMachineTypeColor();
        }

        /// <summary>
        /// Same toggle-and-repaint, using the "TTT" code.
        /// </summary>
        private void TrackTypeTractor_Tapped(object sender, EventArgs e)
        {
            if (viewModel.MachineTypes.Contains("TTT"))
            {
                viewModel.MachineTypes.Remove("TTT");
            }
            else
            {
                viewModel.MachineTypes.Add("TTT");
            }
            ChangeMachineTypeColor();
        }

        /// <summary>
        /// Same toggle-and-repaint, using the "WL" code. Removing the last remaining code sends
        /// ChangeMachineTypeColor into the all-selected branch.
        /// </summary>
        private void WheelLoader_Tapped(object sender, EventArgs e)
        {
            if (viewModel.MachineTypes.Contains("WL"))
            {
                viewModel.MachineTypes.Remove("WL");
            }
            else
            {
                viewModel.MachineTypes.Add("WL");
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
