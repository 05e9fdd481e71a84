/*
 * Shows the faults for one serial number in a popup that callers can await like a modal dialog.
 * DisplayAsync builds the page, pushes it and waits on a TaskCompletionSource. OnDisappearing
 * completes that source with popupResult. Cancel clears the result before removing the page, while
 * OK removes it and leaves the result unchanged. The list's view model wraps a filter view model
 * built from the serial number.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using QuadaFen.ViewModels;
using QuadaFen.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    // Parts on code behind to make PopupFault behave as Modal Dialog  
    // https://stackoverflow.com/questions/41720588/mimic-modal-dialog-behavior-using-xamarin-forms-to-wait-for-user-input-before-c
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupFault : PopupPage
    {
        /// <summary>
        /// Completed only in OnDisappearing, and a second SetResult would throw, so each instance
        /// is shown once.
        /// </summary>
        private TaskCompletionSource<string> _taskCompletionSource = new TaskCompletionSource<string>();
        private Task<string> PopupClosedTask => _taskCompletionSource.Task;

        #region parameters    

        private DateTime? lastTapTime = null;

        private FaultSingleFilterViewModel filterViewModel { get; set; }
        private FaultSingleListViewModel viewModel { get; set; }

        private string popupResult;
        #endregion

        #region constructor 
        /// <summary>
        /// Private, so pages are created only through DisplayAsync.
        /// </summary>
        private PopupFault(string serialNumber)
        {
            InitializeComponent();

            filterViewModel = new FaultSingleFilterViewModel(serialNumber);
            viewModel = new FaultSingleListViewModel(filterViewModel);

            BindingContext = viewModel;
        }
        #endregion

        #region event and command
        public int CurrentPageLevel { get; set; }

        private void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Fires only for the last loaded item: with 20 items, index 19 gives 21 > 20, while
            // index 18 gives 20 and does nothing.
            if (e.ItemIndex + 2 > viewModel.ListItems.Count)
            {
                viewModel.LoadNextPageCommand.Execute(null);
            }
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _taskCompletionSource.SetResult(popupResult); //end the Pop Up with its result
        }

        private async void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            popupResult = null;
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        private async void ButtonOK_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        #endregion



        #region global function 

        public static async Task<string> DisplayAsync(string serialNumber)
        {
            //Check PopupPage Queue
            await PopupHolder.Instance.WaitForPINClosed();

            var popup = new PopupFault(serialNumber);
            {
                popup.popupResult = null;
            }

            await PopupNavigation.Instance.PushAsync(popup);
            // Resumes after OnDisappearing and returns popupResult as it stood then, which is null
            // after Cancel.
            return await popup.PopupClosedTask;//set PopupClosedTask's string as popup pagee's result
        }



        #endregion
    }


}
