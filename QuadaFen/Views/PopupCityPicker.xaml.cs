/*
 * Shows a multi-selection picker as a popup and lets callers await its closing. DisplayAsync first
 * waits on PopupHolder, then builds the page around the caller's item collection and pushes it
 * through PopupNavigation. It then awaits a task that OnDisappearing completes when the page goes
 * away. OnDisappearing sets the result to false, so the awaited value is false.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using QuadaFen.Models;
using QuadaFen.Services;
using QuadaFen.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupCityPicker : PopupPage
    {
        /// <summary>
        /// A TaskCompletionSource can be completed only once, so each page instance backs exactly
        /// one DisplayAsync call.
        /// </summary>
        TaskCompletionSource<bool> _taskCompletionSource;
        MultiPickerViewModel multiPickerViewModel;
        bool popupResult = false;

        Task<bool> PopupClosedTask => _taskCompletionSource.Task;


        private PopupCityPicker(FullyObservableCollection<MultPickerItem> allItemsWithSelection, string pageType)
        {
            _taskCompletionSource = new TaskCompletionSource<bool>();
            InitializeComponent();
            this.BindingContext = multiPickerViewModel = new MultiPickerViewModel(allItemsWithSelection);
            this.Title = pageType;
        }

        async private void OnClosePopup(object sender, EventArgs e)
        {
           
            // Removing the page leads to OnDisappearing, which completes the pending task and
            // releases the awaiting caller.
            await PopupNavigation.Instance.RemovePageAsync(this);

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            popupResult = false;
            _taskCompletionSource.SetResult(popupResult);
            multiPickerViewModel.SearchCriteria = null;
           
        }

        public static async Task<bool> DisplayAsync(FullyObservableCollection<MultPickerItem> allItemsWithSelection, string pageType)
        {
            // This popup is not pushed until WaitForPINClosed completes.
            await PopupHolder.Instance.WaitForPINClosed();

            PopupCityPicker popup = new PopupCityPicker(allItemsWithSelection, pageType) ;
            
            popup.popupResult = false;
            
            await PopupNavigation.Instance.PushAsync(popup);
            
            // The caller resumes only after OnDisappearing has called SetResult.
            return await popup.PopupClosedTask;
        }

        void OnDoNothing(object sender, EventArgs e)
        {
            ///do nothing
        }


    }
}
