/*
 * Shows a picker popup over a shared collection of selectable items and lets callers await its
 * closing. DisplayAsync waits for the holder's PIN popup to close, then builds the page with a
 * view model over the collection, pushes it, and awaits a task that OnDisappearing completes. The
 * awaited result is always false.
 */
using System;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Services;
using QuadaFen.Models;
using QuadaFen.ViewModels;
using QuadaFen.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupCountyPicker : PopupPage
    {
        /// <summary>
        /// Set once per page in OnDisappearing, and DisplayAsync awaits its task.
        /// </summary>
        TaskCompletionSource<bool> _taskCompletionSource;
        private Task<bool> PopupClosedTask { get { return _taskCompletionSource.Task; } }
        MultiPickerViewModel multiPickerViewModel;
        private bool popupResult;

        private PopupCountyPicker(FullyObservableCollection<MultPickerItem> allItemsWithSelection, string pageType)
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

            // Resumes the DisplayAsync caller with false, however the page was closed.
            _taskCompletionSource.SetResult(popupResult);
            // Clears the search text held by the view model when the page goes away.
            multiPickerViewModel.SearchCriteria = null;
        }

        public async static Task<bool> DisplayAsync(FullyObservableCollection<MultPickerItem> allItemsWithSelection, string pageType)
        {
            // Waits for the PIN popup to close before this page is pushed.
            await PopupHolder.Instance.WaitForPINClosed();

            PopupCountyPicker popup = new PopupCountyPicker(allItemsWithSelection, pageType);
            popup.popupResult = false;
            await PopupNavigation.Instance.PushAsync(popup);
            return await popup.PopupClosedTask;
        }

        private async void OnClosePopup(object sender, EventArgs e)
        {
            // Removing the page leads to OnDisappearing, which completes the awaited task.
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>
        /// Takes the event without doing anything.
        /// </summary>
        private void OnDoNothing(object sender, EventArgs e)
        {
        }
    }
}
