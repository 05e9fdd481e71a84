/*
 * Equipment-picking page for a fence, sharing the caller's FenceCreateViewModel as its binding
 * context. Scrolling to the end of the list loads the next page. A debounced filter button opens a
 * dialog, then swaps the filter icon and reloads the list when the dialog returns true. Checking
 * items is capped at 100.
 */
using System;
using System.Linq;
using QuadaFen.Controls;
using QuadaFen.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FenceEditAddEquipmentPage : ContentPage
    {
        /// <summary>
        /// Time of the last accepted filter tap; null until the first one.
        /// </summary>
        DateTime? lastTapTime;
        ViewModels.FenceCreateViewModel _viewModel;
        public int CurrentPageLevel { get; set; }

        public FenceEditAddEquipmentPage(ViewModels.FenceCreateViewModel viewModel)
        {
            Util.Logger.o.Info("FenceAddEquipmentPage");
            InitializeComponent();
            BindingContext = _viewModel = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Only the last row triggers loading: with 20 items, index 19 gives 21 > 20, while
            // index 18 gives 20 > 20, which is false.
            if (e.ItemIndex + 2 > _viewModel.ListItems.Count)
            {
                _viewModel.LoadNextPageCommand.Execute(null);
            }
        }

        async void FilterIcon_Clicked(object sender, EventArgs e)
        {
            // Taps within ClickIntervalMs of the previous accepted tap are ignored.
            if (lastTapTime != null && lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                return;

            lastTapTime = DateTime.Now;
            if (await FenceAddEquipmentFilterPage.DisplayAsync(_viewModel.filterViewModel))
            {
                Util.Logger.o.Info("EquipmentListPageFilter, StartData: " );

                // The icon variant shows whether a serial-number filter is active.
                if (String.IsNullOrEmpty(_viewModel.filterViewModel.SerialNumber))
                    FilterIcon.IconImageSource = (ImageSource)ImageSource.FromFile("toolbar_filter0");
                else
                    FilterIcon.IconImageSource = (ImageSource)ImageSource.FromFile("toolbar_filter1");

                await _viewModel.ExecuteLoadItemsCommand(true);
            }
        }

        async void OnToggleItemCommand(object sender, CheckedChangedEventArgs e)
        {
            // Recounts from the whole list on every toggle, so the count cannot drift from the
            // actual checked state.
            _viewModel.CheckNumber = _viewModel.ListItems.Count(i => i.IsChecked);
            Util.Logger.o.Info("FenceCreateViewModel.OnToggleItemCommand.CheckNumber" + _viewModel.CheckNumber);
            var checkBox = sender as CheckBox;
            // The count already includes the box just checked, so the 101st check is undone and a
            // warning is shown.
            if (_viewModel.CheckNumber > 100 && e.Value == true)
            {
                checkBox.IsChecked = false;
                await PopupAlert.Display(QuadaFen.Resources.AppResources.Warning, QuadaFen.Resources.AppResources.NoMoreDevices, QuadaFen.Resources.AppResources.Confirm, true);
            }
        }

    }
}
