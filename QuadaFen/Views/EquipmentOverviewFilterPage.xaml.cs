/*
 * Shows a popup that lets the user edit an equipment-overview filter held in a shared view model,
 * and reports whether the user committed. DisplayAsync builds the page, pushes it and awaits a
 * task that OnDisappearing completes with popupResult, which Cancel_Clicked or Commit_Clicked set
 * just before removing the page. The tap handlers write machine types, bound status, online status
 * and warranty dates straight into the view model, so edits exist even when the result is false.
 * Machine-type frame and label colors are set in code from application resources, recalculated
 * after every change to MachineTypes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using QuadaFen.Models;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentOverviewFilterPage : PopupPage
    {
        #region 属性
        /// <summary>
        /// Created once per page, so each popup instance yields exactly one awaited result.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;
        /// <summary>
        /// Defaults to false, so any dismissal that does not pass through Commit_Clicked reports
        /// false.
        /// </summary>
        private bool popupResult;
        /// <summary>
        /// The caller's view model, also used as BindingContext; the page mutates it in place
        /// rather than copying it.
        /// </summary>
        private readonly EquipmentOverviewFilterViewModel equipmentOverviewFilterViewModel;

        /// <summary>
        /// Awaited by DisplayAsync; it finishes only when OnDisappearing sets the result.
        /// </summary>
        private Task<bool> PopupClosedTask
        {
            get { return _taskCompletionSource.Task; }
        }
        #endregion

        #region PopupPage的一些操作
        /// <summary>
        /// Private, so DisplayAsync is the only way to open the page and obtain its result.
        /// </summary>
        private EquipmentOverviewFilterPage(EquipmentOverviewFilterViewModel viewModel)
        {
            _taskCompletionSource = new TaskCompletionSource<bool>();
            Logger.o.Info("EquipmentFilterPage");
            InitializeComponent();
            // Must run before ChangeMachineTypeColor, which reads MachineTypes from this view
            // model to set the starting highlight.
            BindingContext = equipmentOverviewFilterViewModel = viewModel;
            popupResult = false;
            ChangeMachineTypeColor();
            // Both hour-range entries share one handler that keeps their text numeric.
            totalhourmin.TextChanged += Entry_TextChanged;
            totalhourmax.TextChanged += Entry_TextChanged;
        }
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing an entry puts "0" in it; that assignment raises TextChanged again with "0",
            // which parses and stops there.
            if (e.NewTextValue == "")
            {
                ((Entry)sender).Text = "0";
            }
            else
            {
                // Any text int.TryParse rejects is rolled back, e.g. typing "12a" after "12"
                // restores "12"; a leading minus such as "-5" parses and is kept.
                if (!int.TryParse(e.NewTextValue, out int result))
                    ((Entry)sender).Text = e.OldTextValue;//只能输入数字
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Completes PopupClosedTask with whatever popupResult holds when the page leaves the
            // screen, releasing the await in DisplayAsync.
            _taskCompletionSource.SetResult(popupResult);
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            // Set before RemovePageAsync because removal triggers OnDisappearing, which reads this
            // flag.
            popupResult = false;
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        async void Commit_Clicked(object sender, EventArgs e)
        {
            // Same ordering as Cancel_Clicked: the flag must be true before removal causes
            // OnDisappearing to publish it.
            popupResult = true;

            await PopupNavigation.Instance.RemovePageAsync(this);
        }
        /// <summary>
        /// Returns true only when the user pressed Commit; the view model holds the edited filter
        /// either way.
        /// </summary>
        public static async Task<bool> DisplayAsync(EquipmentOverviewFilterViewModel equipmentOverviewFilterViewModel)
        {
            // Opening waits until Services.PopupHolder.Instance.WaitForPINClosed completes, so
            // this popup is not pushed before that wait ends.
            await Services.PopupHolder.Instance.WaitForPINClosed();

            var popup = new EquipmentOverviewFilterPage(equipmentOverviewFilterViewModel);

            popup.popupResult = false;
            await PopupNavigation.Instance.PushAsync(popup);
            // Resolves after the page is removed and OnDisappearing has run.
            return await popup.PopupClosedTask;
        }
        #endregion
        #region 设备类型
        /// <summary>
        /// The "nothing chosen" look: the All frame uses the Select colors and all four type frames
        /// use the UnSelect colors.
        /// </summary>
        void InitializeMachineTypeColor()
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
        /// An empty MachineTypes set means all types, so it falls back to
        /// InitializeMachineTypeColor; otherwise All is dimmed and each type frame is lit only if
        /// its code is in the set. E.g. {"MG","WL"} lights MotorGrader and WheelLoader and dims
        /// SoilCompactor and TrackTypeTractor.
        /// </summary>
        void ChangeMachineTypeColor()
        {
            if (equipmentOverviewFilterViewModel.MachineTypes.Count == 0)
            {
                InitializeMachineTypeColor();
                return;
            }
            // With at least one specific type chosen, the All option is always shown unselected.
            EquipmentTypeAllFrame.BorderColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBrColor"];
            EquipmentTypeAllFrame.BackgroundColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectBgColor"];
            EquipmentTypeAllLabel.TextColor = (Color)Application.Current.Resources["EquipmentFilterUnSelectColor"];
            #region MG
            if (equipmentOverviewFilterViewModel.MachineTypes.Contains("MG"))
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
            #endregion
            #region SCOM
            if (equipmentOverviewFilterViewModel.MachineTypes.Contains("SCOM"))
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
            #endregion
            #region TTT
            if (equipmentOverviewFilterViewModel.MachineTypes.Contains("TTT"))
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
            #endregion
            #region WL
            if (equipmentOverviewFilterViewModel.MachineTypes.Contains("WL"))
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
            #endregion
        }

        /// <summary>
        /// Choosing All empties the set rather than adding every code, matching the rule that an
        /// empty set means all types.
        /// </summary>
        void EquipmentTypeAll_Tapped(object sender, EventArgs e)
        {
            equipmentOverviewFilterViewModel.MachineTypes.Clear();
            InitializeMachineTypeColor();

        }

        /// <summary>
        /// Toggles "MG": the Contains check keeps the code from being added twice, and removing the
        /// last chosen code leaves an empty set, which ChangeMachineTypeColor shows as All.
        /// </summary>
        void MotorGrader_Tapped(object sender, EventArgs e)
        {
            if (equipmentOverviewFilterViewModel.MachineTypes.Contains("MG"))
            {
                equipmentOverviewFilterViewModel.MachineTypes.Remove("MG");
            }
            else
            {
                equipmentOverviewFilterViewModel.MachineTypes.Add("MG");
            }

            ChangeMachineTypeColor();
        }
        /// <summary>
        /// Same toggle as MotorGrader_Tapped for the "SCOM" code.
        /// </summary>
        void SoilCompactor_Tapped(object sender, EventArgs e)
        {
            if (equipmentOverviewFilterViewModel.MachineTypes.Contains("SCOM"))
            {
                equipmentOverviewFilterViewModel.MachineTypes.Remove("SCOM");
            }
            else
            {
                equipmentOverviewFilterViewModel.MachineTypes.Add("SCOM");
            }

            ChangeMachineTypeColor();
        }

        /// <summary>
        /// Same toggle as MotorGrader_Tapped for the "TTT" code.
        /// </summary>
        void TrackTypeTractor_Tapped(object sender, EventArgs e)
        {
            if (equipmentOverviewFilterViewModel.MachineTypes.Contains("TTT"))
            {
                equipmentOverviewFilterViewModel.MachineTypes.Remove("TTT");
            }
            else
            {
                equipmentOverviewFilterViewModel.MachineTypes.Add("TTT");
            }

            ChangeMachineTypeColor();
        }
        /// <summary>
        /// Same toggle as MotorGrader_Tapped for the "WL" code.
        /// </summary>
        void WheelLoader_Tapped(object sender, EventArgs e)
        {
            if (equipmentOverviewFilterViewModel.MachineTypes.Contains("WL"))
            {
                equipmentOverviewFilterViewModel.MachineTypes.Remove("WL");
            }
            else
            {
                equipmentOverviewFilterViewModel.MachineTypes.Add("WL");
            }

            ChangeMachineTypeColor();
        }
        #endregion

        #region 绑定状态 All Y  N

        /// <summary>
        /// Bound status uses the literal "All" for no filter, unlike Status below, which uses an
        /// empty string; these handlers set the value only and change no colors in code.
        /// </summary>
        void BoundStatusAll_Tapped(object sender, EventArgs e)
        {
            equipmentOverviewFilterViewModel.EquipmentBoundStatus = "All";
        }

        void Bound_Tapped(object sender, EventArgs e)
        {
            equipmentOverviewFilterViewModel.EquipmentBoundStatus = "Y";
        }

        void Unbound_Tapped(object sender, EventArgs e)
        {
            equipmentOverviewFilterViewModel.EquipmentBoundStatus = "N";
        }
        #endregion
        #region 设备状态 All Y  N
        /// <summary>
        /// Status uses "" for all, "Y" for online and "N" for offline.
        /// </summary>
        void EquipmentStatusAll_Tapped(object sender, EventArgs e)
        {
            equipmentOverviewFilterViewModel.Status = "";
        }
        void EquipmentStatusOnline_Tapped(object sender, EventArgs e)
        {
            equipmentOverviewFilterViewModel.Status = "Y";
        }
        void EquipmentStatusOffline_Tapped(object sender, EventArgs e)
        {
            equipmentOverviewFilterViewModel.Status = "N";

        }
        #endregion
        #region reset清空数据
        /// <summary>
        /// Clears only the warranty dates: null in the view model, and each DatePicker's Date reset
        /// to its default value through ClearValue; machine types, bound status, status and hour
        /// entries keep their values.
        /// </summary>
        async void Reset_Tapped(object sender, EventArgs e)
        {
            equipmentOverviewFilterViewModel.WarrantyStartDate = null;
            equipmentOverviewFilterViewModel.WarrantyEndDate = null;
            WarrantyStartDate.ClearValue(DatePicker.DateProperty);
            WarrantyEndDate.ClearValue(DatePicker.DateProperty);
        }
        #endregion
    }
}
