/*
 * Edits an existing fence's settings held in a shared FenceCreateViewModel. The constructor copies
 * the view model's "1"/"0" string flags and shape name into switches and radio buttons, and the
 * event handlers write the user's changes back and set IsModified. While the page is visible it
 * registers OnPageClosing with AppShell, so closing with unsaved changes asks the user first, and
 * it blocks the back gesture while the model is modified. The Next button checks the name and
 * alert choices, then pushes either the map page or the final page with the same view model.
 */
using System;
using System.Threading.Tasks;
using QuadaFen.Controls;
using QuadaFen.Resources;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FenceEditPage : ContentPageNoBack
    {
        /// <summary>
        /// Navigation stack depth recorded in OnAppearing. If the stack is deeper when Next is
        /// tapped (e.g. 3 recorded, 4 now), a page was already pushed and the tap is ignored.
        /// </summary>
        public int CurrentPageLevel { get; set; }
        private readonly FenceCreateViewModel _viewModel;
        public FenceEditPage(FenceCreateViewModel viewModel)
        {
            InitializeComponent();

            // The same instance is the binding source and is also handed to the pages pushed from
            // here, so they all share one edit state.
            BindingContext = _viewModel = viewModel;
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Only the exact string "1" turns a control on; null or any other value leaves it off.
            if (viewModel.FenceStatus == "1")
            {
                FenceStatusSwitch.IsToggled = true;
            }
            else
            {
                FenceStatusSwitch.IsToggled = false;
            }

            if (viewModel.InRule == "1")
            {
                EnterAlert.IsToggled = true;
            }
            else
            {
                EnterAlert.IsToggled = false;
            }

            if (viewModel.OutRule == "1")
            {
                ExitAlert.IsToggled = true;
            }
            else
            {
                ExitAlert.IsToggled = false;
            }

            //围栏类型
            switch (viewModel.FenceType)
            {
                case "Circle":
                    CircleRadioButton.IsChecked = true;
                    TriangleRadioButton.IsChecked = false;
                    QuadrilateralRadioButton.IsChecked = false;
                    break;

                case "Triangle":
                    CircleRadioButton.IsChecked = false;
                    TriangleRadioButton.IsChecked = true;
                    QuadrilateralRadioButton.IsChecked = false;
                    break;

                case "Quadrilateral":
                    CircleRadioButton.IsChecked = false;
                    TriangleRadioButton.IsChecked = false;
                    QuadrilateralRadioButton.IsChecked = true;
                    break;
                // An unknown or null FenceType selects the circle, the same as "Circle".
                default:
                    CircleRadioButton.IsChecked = true;
                    TriangleRadioButton.IsChecked = false;
                    QuadrilateralRadioButton.IsChecked = false;
                    break;
            }
        }

        /// <summary>
        /// Runs on any property change. The back gesture is allowed only while IsModified is false.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsBackGestureAllowed = !_viewModel.IsModified;
        }

        /// <summary>
        /// The shell awaits this TaskCompletionSource, and a true result cancels the close. With no
        /// changes it completes false at once, so the close goes ahead. SetResult is reached on
        /// every path; otherwise the waiter would never complete.
        /// </summary>
        private async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            var shouldCancel = false;
            if (_viewModel.IsModified)
            {
                shouldCancel = await PopupAlert.DisplayAsync(AppResources.Notice, AppResources.UnsavedDataWarning,
                    AppResources.ContinueEdit, AppResources.Quit);
            }
            shouldCancelWaiter.SetResult(shouldCancel);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Set here and cleared in OnDisappearing, so the closing hook belongs only to the page
            // on screen.
            AppShell.PageClosing = OnPageClosing;
            _viewModel.OnAppearing();
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Restores the gesture so a block left by unsaved edits does not carry over to other
            // pages.
            IsBackGestureAllowed = true;
            AppShell.PageClosing = null;
        }

        protected async void OnNextButtonClicked(object sender, EventArgs e)
        {
            Logger.o.Info("FenceCreatePage.OnNextButtonClicked: " + Shell.Current.Navigation.NavigationStack.Count);

            // Guards against repeated taps pushing the next page twice.
            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
            {
                return;
            }

            // Checks run in order: an empty name shows the tip, then at least one of enter or exit
            // alert is required, then YesRadioButton decides whether the map page is shown.
            if (string.IsNullOrEmpty(FenceNameEntry.Text))
            {
                FenceNameNoEntryTips.IsVisible = true;
            }
            else if (!(_viewModel.EnterAlert || _viewModel.ExitAlert))
            {
                await PopupToast.Display(AppResources.AlertRequiredTips);
            }
            else if (YesRadioButton.IsChecked)
            {
                // Records whether the user chose to redraw the map. The final page is reached with
                // false when the map step is skipped.
                _viewModel.MapModified = true;
                await Navigation.PushAsync(new FenceCreateMapPage(_viewModel));
            }
            else
            {
                _viewModel.MapModified = false;
                await Navigation.PushAsync(new FenceCreateFinalPage(_viewModel));
            }
        }

        private async void Entry_TextUnfocused(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(FenceNameEntry.Text))
            {
                FenceNameNoEntryTips.IsVisible = true;
            }
        }

        private void Entry_TextFocused(object sender, EventArgs e)
        {
            FenceNameNoEntryTips.IsVisible = false;
        }

        private void OnRadioButtonCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // CheckedChanged also fires for the button being unchecked, so only the newly checked
            // button updates FenceType.
            if (e.Value)
            {
                var radioButton = (RadioButton)sender;

                // FenceType takes the button's displayed Content text, so it holds the resource
                // string for the shape; the quadrilateral's English text ("Rectangle") is no type name.
                _viewModel.FenceType = radioButton == QuadrilateralRadioButton ? "Quadrilateral" : radioButton.Content.ToString();
                Logger.o.Info("FenceCreatePage.OnRadioButtonCheckedChanged: " + radioButton.Content.ToString());
            }
        }

        private void OnRadioButtonCheckedChanged2(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                var radioButton = (RadioButton)sender;
            }
        }

        private void OnToggled(object sender, ToggledEventArgs e)
        {
            Logger.o.Info("FenceCreatePage.OnToggled: " + e.Value.ToString());
            if (e.Value)
            {
                // Writes the same "1"/"0" encoding the constructor reads.
                _viewModel.FenceStatus = "1";
            }
            else
            {
                _viewModel.FenceStatus = "0";
            }
            _viewModel.IsModified = true;
        }

        private void OnToggledEnterAlert(object sender, ToggledEventArgs e)
        {
            Logger.o.Info("FenceCreatePage.OnToggled: " + e.Value.ToString());
            if (e.Value)
            {
                _viewModel.EnterAlert = true;
            }
            else
            {
                _viewModel.EnterAlert = false;
            }
            // IsModified is set whatever the new value is, so switching on and then off again
            // still counts as an unsaved change.
            _viewModel.IsModified = true;
        }

        private void OnToggledExitAlert(object sender, ToggledEventArgs e)
        {
            Logger.o.Info("FenceCreatePage.OnToggled: " + e.Value.ToString());
            if (e.Value)
            {
                _viewModel.ExitAlert = true;
            }
            else
            {
                _viewModel.ExitAlert = false;
            }
            _viewModel.IsModified = true;
        }
    }
}
