/*
 * Code-behind for a page that lists equipment to add to a fence, backed by a shared
 * FenceCreateViewModel. It loads further pages as the list scrolls, opens a filter dialog and then
 * reloads, and caps how many items can be checked at 100.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FenceAddEquipmentPage : ContentPage
    {
        /// <summary>
        /// Time of the last accepted filter tap. While it is null, the first tap always passes.
        /// </summary>
        DateTime? lastTapTime = null;
        FenceCreateViewModel _viewModel;

        public int CurrentPageLevel { get; set; }

        public FenceAddEquipmentPage(FenceCreateViewModel viewModel)
        {
            Logger.o.Info("FenceAddEquipmentPage");
            InitializeComponent();
            BindingContext = _viewModel = viewModel;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
            // Records the navigation stack depth each time the page appears.
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void ListView_ItemAppearing(System.Object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            // With 20 items loaded, index 18 gives 20 > 20, which is false. Index 19 gives 21 >
            // 20, so the next page loads only when the last item appears.
            if (e.ItemIndex + 2 > _viewModel.ListItems.Count)
            {
                _viewModel.LoadNextPageCommand.Execute(null);
            }
        }
        async void FilterIcon_Clicked(object sender, EventArgs e)
        {
            //防連點
            if (lastTapTime.HasValue)
            {
                // Taps within ClickIntervalMs of the last accepted tap are dropped. Only accepted
                // taps reset the timestamp.
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                {
                    return;
                }
            }
            lastTapTime = DateTime.Now;

            if (await FenceAddEquipmentFilterPage.DisplayAsync(_viewModel.filterViewModel))
            {
                Logger.o.Info("EquipmentListPageFilter, StartData: ");

                // The icon shows whether a serial-number filter is set.
                if (string.IsNullOrEmpty(_viewModel.filterViewModel.SerialNumber))
                    FilterIcon.IconImageSource = "toolbar_filter0";
                else
                    FilterIcon.IconImageSource = "toolbar_filter1";

                await _viewModel.ExecuteLoadItemsCommand(true);
            }
        }
        
        async void OnToggleItemCommand(object sender, CheckedChangedEventArgs e)
        {
            // The count is recomputed across all loaded items on each toggle.
            _viewModel.CheckNumber = _viewModel.ListItems.Count(i => i.IsChecked);
            Logger.o.Info("FenceCreateViewModel.OnToggleItemCommand.CheckNumber" + _viewModel.CheckNumber.ToString());
            CheckBox check = sender as CheckBox;
            if (_viewModel.CheckNumber > 100 && e.Value)
            {
                // Unchecking raises this handler again with e.Value false, so the alert is not
                // shown a second time.
                check.IsChecked = false;
                await PopupAlert.Display(AppResources.Warning, AppResources.NoMoreDevices, AppResources.Confirm, true);
            }
        }
    }
}
