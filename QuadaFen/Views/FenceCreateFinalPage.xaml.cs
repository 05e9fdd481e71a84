/*
 * Final step of fence creation. The constructor fills the display texts from the shared view
 * model: alert rules, on/off status and a localized fence type, and it stamps a creation time when
 * the fence is new. While the page is shown, it registers a closing handler with AppShell that
 * asks for confirmation if the view model reports unsaved changes. The back gesture is also
 * blocked while there are unsaved changes. Leaving the page undoes both.
 */
using QuadaFen.Controls;
using QuadaFen.Resources;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FenceCreateFinalPage : ContentPageNoBack
    {
        /// <summary>
        /// Passed in by the caller and also used as the BindingContext, so the page and the XAML
        /// share one instance.
        /// </summary>
        readonly FenceCreateViewModel _viewModel;
        public FenceCreateFinalPage(FenceCreateViewModel viewModel)
        {
            Logger.o.Info("FenceCreateFinalPage()" + viewModel.FenceName);
            InitializeComponent();
            BindingContext = _viewModel = viewModel;

            // Builds a comma-joined label when both alerts are set, a single label when one is
            // set, and an empty string when neither is.
            if (_viewModel.EnterAlert == true && _viewModel.ExitAlert == true)
            {
                _viewModel.AlertRules = AppResources.EnterAlert + ", " + AppResources.ExitAlert;
            }
            else if (_viewModel.EnterAlert == true)
            {
                _viewModel.AlertRules = AppResources.EnterAlert;
            }
            else if (_viewModel.ExitAlert == true)
            {
                _viewModel.AlertRules = AppResources.ExitAlert;
            }
            else
            {
                _viewModel.AlertRules = "";
            }
            
            // Only the exact string "0" shows Off; any other value, null included, shows On.
            if (_viewModel.FenceStatus == "0")
            {
                FenceStatus.Text = AppResources.Off;
            }
            else
            {
                FenceStatus.Text = AppResources.On;
            }

            // A null FenceID marks a new fence, so only new fences get a creation time here.
            if (_viewModel.FenceID == null)
            {
                _viewModel.CreateTime = DateTime.Now.ToLocalTime().ToString();
            }

            // Accepts both the English and the Chinese stored names; any unrecognized type is
            // shown as Circle.
            switch (viewModel.FenceType)
            {
                case "Circle":
                case "圆形":
                    FenceType.Text = AppResources.Circle;
                    break;
                case "Triangle":
                case "三角形":
                    FenceType.Text = AppResources.Triangle;
                    break;
                case "Quadrilateral":
                case "四边形":
                    FenceType.Text = AppResources.Quadrilateral;
                    break;
                default:
                    FenceType.Text = AppResources.Circle;
                    break;
            }
            // This is the view model's PropertyChanged event, so the back gesture is re-evaluated
            // from IsModified whenever a view model property changes.
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsBackGestureAllowed = !_viewModel.IsModified;
        }

        /// <summary>
        /// The shell awaits this result; true cancels the close. When there are no changes, it
        /// completes with false without showing the popup.
        /// </summary>
        async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            var shouldCancel = false;
            if (_viewModel.IsModified)
            {
                // The popup's result is passed straight through as the cancel flag.
                shouldCancel = await PopupAlert.DisplayAsync(AppResources.Notice, AppResources.UnsavedDataWarning, AppResources.ContinueEdit, AppResources.Quit);
            }

            shouldCancelWaiter.SetResult(shouldCancel);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set again on every appearance because OnDisappearing clears it.
            AppShell.PageClosing = OnPageClosing;
            _viewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Restores the gesture so a block left by unsaved edits does not carry over to other
            // pages.
            IsBackGestureAllowed = true;
            AppShell.PageClosing = null;
        }

        async void AddEquipmentBtnClicked(object sender, EventArgs e)
        {
            Logger.o.Info("FenceCreateFinalPage().AddEquipmentBtnClicked: " + _viewModel.FenceID);
            // Uses the same FenceID null test as the constructor to choose between updating a
            // fence and submitting a new one.
            if (_viewModel.FenceID != null)
            {
                await _viewModel.UpdateForAddEquipment();
            }
            else
            {
                await _viewModel.SubMitForAddEquipment();
            }
        }
    }
}
