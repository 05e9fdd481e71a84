/*
 * Shows a popup whose view model wraps the caller's item collection, and lets the caller await its
 * closing. DisplayAsync waits on PopupHolder, pushes a new instance, then awaits a task that
 * OnDisappearing completes with false, the only value popupResult is ever given.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupMultiPicker : PopupPage
    {
        /// <summary>
        /// Each instance creates its own source in the constructor, so every popup has its own
        /// awaited task.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;

        private Task<bool> PopupClosedTask
        {
            get { return _taskCompletionSource.Task; }
        }

        private MultiPickerViewModel multiPickerViewModel;
        private bool popupResult;

        private PopupMultiPicker(FullyObservableCollection<MultPickerItem> allItemsWithSelection)
        {
            _taskCompletionSource = new TaskCompletionSource<bool>();

            InitializeComponent();

            // Keeps the view model in a field so OnDisappearing can reset its search criteria.
            BindingContext = multiPickerViewModel = new MultiPickerViewModel(allItemsWithSelection);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            popupResult = false;
            // Completing the source here releases the await in DisplayAsync.
            _taskCompletionSource.SetResult(popupResult);

            //clear out the search criteria when the popup closes.
            multiPickerViewModel.SearchCriteria = null;
        }

        public static async Task<Boolean> DisplayAsync(FullyObservableCollection<MultPickerItem> allItemsWithSelection)
        {
            // Waits on PopupHolder.Instance.WaitForPINClosed before building and pushing this
            // popup.
            await PopupHolder.Instance.WaitForPINClosed();
            var popup = new PopupMultiPicker(allItemsWithSelection);
            popup.popupResult = false;

            await PopupNavigation.Instance.PushAsync(popup, true);
            return await popup.PopupClosedTask;
        }

        async void OnClosePopup(object sender, EventArgs e)
        {
            // Removing the page leads to OnDisappearing, which completes the task the caller
            // awaits.
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        private void OnDoNothing(object sender, EventArgs e)
        {
            //capture touches on the content layout so that they don't reach the outer layout and close the popup.
        }
    }
}
