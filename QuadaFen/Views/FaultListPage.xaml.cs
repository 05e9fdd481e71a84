/*
 * Code-behind for a page whose list binds to a FaultListViewModel and shares that view model's
 * filter view model with a filter dialog. On appearing, it calls the view model's OnAppearing and
 * records the navigation stack depth. Scrolling to the end requests the next page. The filter
 * button opens the dialog, switches the icon and reloads the items.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuadaFen.Consts;
using QuadaFen.Converter;
using QuadaFen.Models;
using QuadaFen.Util;
using QuadaFen.ViewModels;


namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaultListPage : ContentPage
    {
        /// <summary>
        /// Time of the last accepted filter tap. Taps within Config.ClickIntervalMs of it are
        /// ignored, so a quick double tap opens only one dialog.
        /// </summary>
        private DateTime? lastTapTime;

        public int CurrentPageLevel { get; set; }

        private FaultAlertFilterViewModel filterViewModel;

        private FaultListViewModel viewModel;

        public string EquipmentStatus;

        public FaultListPage(FaultListViewModel faultListViewModel)
        {
            Logger.o.Info("FaultListPage");
            InitializeComponent();

            BindingContext = viewModel = faultListViewModel;

            filterViewModel = faultListViewModel.filterViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            viewModel.OnAppearing();

            // For example, a root page with one page pushed on top gives 2.
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Only the last item passes this check. With 20 items, index 18 gives 20 > 20, which
            // is false, while index 19 gives 21 > 20.
            if (e.ItemIndex + 2 > viewModel.ListItems.Count)
            {
                viewModel.LoadNextPageCommand.Execute(null);
            }
        }

        async void FilterIcon_Clicked(object sender, EventArgs e)
        {
            if (lastTapTime != null)
            {
                if (((DateTime)lastTapTime).AddMilliseconds(Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }
            lastTapTime = DateTime.Now;

            if (await FaultAlertFilterPage.DisplayAsync(filterViewModel))
            {
                Logger.o.Info("EquipmentListPageFilter, StartData: ");

                // The icon reflects only SerialNumber, so other filter values leave it unchanged.
                if (string.IsNullOrEmpty(filterViewModel.SerialNumber))
                {
                    FilterIcon.IconImageSource = "toolbar_filter0";
                }
                else
                {
                    FilterIcon.IconImageSource = "toolbar_filter1";
                }
                // This runs only when the dialog returns true, so a cancelled dialog leaves the
                // list and icon as they were.
                await viewModel.ExecuteLoadItemsCommand(true);
            }
        }
    }
}
