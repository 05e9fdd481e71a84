/*
 * Shows a multi-item picker as a popup and lets callers await its closing. DisplayAsync first
 * waits on PopupHolder, then builds the page around the caller's item collection, pushes it, and
 * awaits a task that OnDisappearing completes with false. OnClosePopup removes the page, which
 * leads to that disappearance.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using QuadaFen.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupCountryPicker : Rg.Plugins.Popup.Pages.PopupPage
    {
        TaskCompletionSource<bool> _taskCompletionSource;
        readonly MultiPickerViewModel multiPickerViewModel;
        bool popupResult;

        /// <summary>
        /// DisplayAsync awaits this task, and it finishes only once OnDisappearing sets its result.
        /// </summary>
        private Task<bool> PopupClosedTask { get { return _taskCompletionSource.Task; } }
        private PopupCountryPicker(Models.FullyObservableCollection<Models.MultPickerItem> allItemsWithSelection, string pageType)
        {
            _taskCompletionSource = new System.Threading.Tasks.TaskCompletionSource<bool>();
            
            InitializeComponent();

            // The view model is kept in a field so that OnDisappearing can clear its search text.
            BindingContext = multiPickerViewModel = new MultiPickerViewModel(allItemsWithSelection);
            
            this.Title = pageType;


        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            popupResult = false;
            // Setting the result here means any way of leaving the page ends the pending
            // DisplayAsync call with false.
            _taskCompletionSource.SetResult(popupResult);
            multiPickerViewModel.SearchCriteria = null;
        }

        public static async Task<bool> DisplayAsync(Models.FullyObservableCollection<Models.MultPickerItem> allItemsWithSelection, string pageType)
        {
            // The picker is not pushed until PopupHolder's wait completes.
            await Services.PopupHolder.Instance.WaitForPINClosed();

            var popup = new PopupCountryPicker(allItemsWithSelection, pageType);

            popup.popupResult = false;

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);

            return await popup.PopupClosedTask;
        }



        private async void OnClosePopup(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this, true);
        }
        private void OnDoNothing(object sender, EventArgs e)
        {
        }
    }
}
