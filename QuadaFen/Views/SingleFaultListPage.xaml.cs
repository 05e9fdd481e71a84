/*
 * Shows a paged list of fault records, optionally scoped to one serial number, and lets the user
 * narrow it through a filter page. Each constructor builds a filter view model whose start date is
 * today and passes it into the list view model, which becomes the binding context. The same filter
 * object is kept here so that the filter dialog edits it directly. Scrolling to the end requests
 * the next page, and accepting the filter updates the toolbar icon and reloads the items.
 */
using QuadaFen.Util;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleFaultListPage : ContentPage
    {
        public int CurrentPageLevel { get; set; }
        /// <summary>
        /// Stays null until the first filter tap, so the first tap is never debounced.
        /// </summary>
        private System.DateTime? lastTapTime;
        private FaultSingleFilterViewModel filterViewModel;

        private FaultSingleListViewModel viewModel;
        /// <summary>
        /// Query key of the "FaultAlert" push route. Shell applies the query to the page's
        /// BindingContext too, so the view model's own QueryProperty receives it from a route.
        /// </summary>
        public string NewSerialNumber { set => viewModel.NewSerialNumber = value; }
        /// <summary>
        /// Uses an empty serial number and passes true as the list view model's second argument.
        /// </summary>
        public SingleFaultListPage()
        {
            Logger.o.Info("SingleFaultListPage");
            InitializeComponent();
            filterViewModel = new FaultSingleFilterViewModel("") { StartDate = System.DateTime.Today.ToString() };
            viewModel = new FaultSingleListViewModel(filterViewModel, true);
            BindingContext = viewModel;
        }
        public SingleFaultListPage(string serialNumber)
        {
            Logger.o.Info("SingleFaultListPage");
            InitializeComponent();
            filterViewModel = new FaultSingleFilterViewModel(serialNumber) { StartDate = System.DateTime.Today.ToString() };
            viewModel = new FaultSingleListViewModel(filterViewModel);
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            viewModel.OnAppearing();
            // Recorded as the Shell navigation stack depth each time the page appears.
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        /// <summary>
        /// ListView  條目出現時觸發 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">ItemIndex為從0開始的數字</param>
        private void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // 多一+1，因為index少一個
            // 倒數第2個load下一頁
            if (e.ItemIndex + 2 > viewModel.ListItems.Count)
            {
                // With 20 items loaded, index 18 gives 20 > 20 (false) and index 19 gives 21 > 20,
                // so the last row triggers the load, and it fires again whenever that row
                // reappears.
                viewModel.LoadNextPageCommand.Execute(null);
            }
        }


        private async void FilterIcon_Clicked(object sender, System.EventArgs e)
        {
            if (lastTapTime.HasValue)
            {
                // Only accepted taps update lastTapTime, so a rejected tap does not extend the
                // wait.
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > System.DateTime.Now)  // 距離上次點擊未超過0.5秒
                    return;
            }
            lastTapTime = System.DateTime.Now; // save last tap time
            // Both a false and a null result skip the reload.
            if (await SingleFaultFilterPage.DisplayAsync(filterViewModel) == true)
            {
                Logger.o.Info("EquipmentListPageFilter, StartData: " + filterViewModel.StartDate + " EndData: " + filterViewModel.EndDate + " SortBy: " + filterViewModel.SelectedSortBy + " FaultGrade: " + filterViewModel.SelectedFaultGrade);
                // StartDate starts as today, so the icon shows the filtered state unless the user
                // clears all four fields.
                if (string.IsNullOrEmpty(filterViewModel.StartDate) && string.IsNullOrEmpty(filterViewModel.EndDate) && string.IsNullOrEmpty(filterViewModel.SelectedSortBy) && string.IsNullOrEmpty(filterViewModel.SelectedFaultGrade))
                {
                    FilterIcon.IconImageSource = "toolbar_filter0";
                }
                else
                {
                    FilterIcon.IconImageSource = "toolbar_filter1";
                }
                await viewModel.ExecuteLoadItemsCommand(true);
            }
        }
    }
}
