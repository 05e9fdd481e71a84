/*
 * Shows a filter popup bound to a BindRequestFilterViewModel and lets callers await whether the
 * user committed it. DisplayAsync pushes the page and awaits a task that completes when the page
 * disappears. Cancel and Commit set popupResult before removing the page, so OnDisappearing passes
 * that flag to the waiting caller.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using QuadaFen.ViewModels;
using QuadaFen.Util;
using System.Threading.Tasks;
using QuadaFen.Services;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BindRequestFilterPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private TaskCompletionSource<bool> _taskCompletionSource;
        private bool popupResult;

        private readonly BindRequestFilterViewModel bindRequestFilterViewModel; 


        private Task<bool> PopupClosedTask => _taskCompletionSource.Task;

        private BindRequestFilterPage(BindRequestFilterViewModel viewModel)
        {
            _taskCompletionSource = new TaskCompletionSource<bool>();
            Logger.o.Info("EquipmentFilterPage");
            InitializeComponent();
            BindingContext = bindRequestFilterViewModel = viewModel;
            popupResult = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Completes the task awaited in DisplayAsync with the flag set by the button that
            // removed the page. If the page closes any other way, the result is false, the value
            // set at construction.
            _taskCompletionSource.SetResult(popupResult);
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            popupResult = false;
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        private async void Commit_Clicked(object sender, EventArgs e)
        {
            popupResult = true;
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        public static async Task<bool> DisplayAsync(BindRequestFilterViewModel bindRequestFilterViewModel)
        {
            // The page is built and pushed only after this awaited task finishes.
            await PopupHolder.Instance.WaitForPINClosed();
            var popup = new BindRequestFilterPage(bindRequestFilterViewModel);
            popup.popupResult = false;
            await PopupNavigation.Instance.PushAsync(popup);
            return await popup.PopupClosedTask;
        }


    }
}
