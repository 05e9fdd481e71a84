/*
 * Shows a modal filter popup for a fault list and lets the caller await whether the user committed
 * it. DisplayAsync waits for the PIN popup to close, pushes a new page and awaits a task that
 * OnDisappearing completes with the latest popupResult. Commit sets that result to true only after
 * the view model validates the dates, Cancel leaves it false, and Reset clears both the view model
 * and the on-screen controls.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using QuadaFen.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleFaultFilterPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Completed from OnDisappearing, so awaiting callers resume only after the popup has left
        /// the navigation stack.
        /// </summary>
        TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();
        private bool popupResult = false;
        private readonly FaultSingleFilterViewModel faultFilterViewModel;

        private Task<bool> PopupClosedTask => _taskCompletionSource.Task;

        private SingleFaultFilterPage(FaultSingleFilterViewModel viewModel)
        {
            Util.Logger.o.Info("SingleFaultFilterPage");

            InitializeComponent();
            BindingContext = faultFilterViewModel = viewModel;
            popupResult = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Stays false unless Commit set it, so closing the popup any other way is reported as
            // a cancel.
            _taskCompletionSource.SetResult(popupResult);
        }

        async void Cancel_Clicked(object sender, System.EventArgs e)
        {
            popupResult = false;
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        async void Commit_Clicked(object sender, System.EventArgs e)
        {
            // When validation fails, the popup stays open and the result is unchanged.
            var dateCheck = await faultFilterViewModel.ValidateDates();
            if (dateCheck)
            {
                popupResult = true;
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        public static async Task<bool> DisplayAsync(FaultSingleFilterViewModel faultFilterViewModel)
        {
            await Services.PopupHolder.Instance.WaitForPINClosed();

            var popup = new SingleFaultFilterPage(faultFilterViewModel) { popupResult = false };
            await PopupNavigation.Instance.PushAsync(popup, true);

            return await popup.PopupClosedTask;
        }

        private async void Reset_Tapped(object sender, System.EventArgs e)
        {
            faultFilterViewModel.StartDate = null;
            faultFilterViewModel.EndDate = null;
            faultFilterViewModel.SelectedSortBy = null;
            faultFilterViewModel.SelectedFaultGrade = null;
            faultFilterViewModel.FaultCode = null;

            // The controls are cleared along with the view model so the visible fields match the
            // reset filter.
            StartDate.ClearValue(DatePicker.DateProperty);
            EndDate.ClearValue(DatePicker.DateProperty);
            SortByPicker.SelectedItem = null;
            FaultGradePicker.SelectedItem = null;
            faultCode.Text = string.Empty;
        }
    }
}
