/*
 * Shows a popup page whose view model wraps the caller's item collection, and lets callers await
 * its closing. DisplayAsync waits on PopupHolder, pushes a new page, then awaits a task that
 * OnDisappearing completes; OnClosePopup removes the page to end it.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuadaFen.Services;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupProvincePicker : PopupPage
    {
        /// <summary>
        /// Created per page in the constructor and completed in OnDisappearing, so DisplayAsync's
        /// caller stays suspended until the page goes away.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;
        MultiPickerViewModel multiPickerViewModel;

        private Task<bool> PopupClosedTask
        {
            get
            {
                return _taskCompletionSource.Task;
            }
        }

        private bool popupResult;

        private PopupProvincePicker(Models.FullyObservableCollection<Models.MultPickerItem> allItemsWithSelection, string pageType)
        {
            _taskCompletionSource = new TaskCompletionSource<bool>();
            InitializeComponent();
            BindingContext = multiPickerViewModel = new MultiPickerViewModel(allItemsWithSelection);
            Title = pageType;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            popupResult = false;
            // The awaited result is always false, however the popup is closed.
            _taskCompletionSource.SetResult(popupResult);
            // Resets the search filter once the result has been set.
            multiPickerViewModel.SearchCriteria = null;
        }

        public static async Task<bool> DisplayAsync(Models.FullyObservableCollection<Models.MultPickerItem> allItemsWithSelection, string pageType)
        {
            // Waits for PopupHolder's PIN popup to close before this page is built and pushed.
            await PopupHolder.Instance.WaitForPINClosed();
            PopupProvincePicker popup = new PopupProvincePicker(allItemsWithSelection, pageType);
            popup.popupResult = false;
            await PopupNavigation.Instance.PushAsync(popup);
            return await popup.PopupClosedTask;
        }

        async void OnClosePopup(object sender, EventArgs e)
        {
            // Removing the page raises OnDisappearing, which completes the task DisplayAsync
            // awaits.
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        async void OnDoNothing(object sender, EventArgs e)
        {
        }
    }
}
