/*
 * Shows a list of fences backed by a list view model that shares one filter view model, so search
 * text written into the filter drives later reloads. Each time the page appears it records the
 * Shell navigation stack depth, and the map and create handlers compare against that depth to
 * ignore taps once another page has been pushed. Scrolling to the last item requests the next page
 * of items, and fence creation is refused with a popup once the fence count reaches ten.
 */
using System;
using System.Linq;
using QuadaFen.Models;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FenceListPage : ContentPage
    {
        private DateTime? lastTapTime;
        FenceListFilterViewModel filterViewModel;
        FenceListViewModel viewModel;

        /// <summary>
        /// NavigationStack.Count in tabbedpage
        /// </summary>
        public int CurrentPageLevel { get; set; }

        public FenceListPage()
        {
            Logger.o.Info("FenceListPage");
            InitializeComponent();
            filterViewModel = new FenceListFilterViewModel();
            // The filter view model is handed in here, so SearchCriteria set by the search bar
            // handlers below is the value the list view model reads when it reloads.
            viewModel = new FenceListViewModel(filterViewModel);
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.OnAppearing();

            // Set CurrentPageLevel on OnAppearing
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Fires only when the last loaded item appears: with 20 items, index 19 gives 21 > 20
            // and loads more, while index 18 gives 20 and does not.
            if (e.ItemIndex + 2 > viewModel.ListItems.Count)
            {
                viewModel.LoadNextPageCommand.Execute(null);
            }
        }

        private async void SearchBar_TextChanged(object sender, EventArgs e)
        {
            // Reloads only when the box has just been emptied while a search was set, which clears
            // the criteria; ordinary typing waits for the search button.
            if (filterViewModel.SearchCriteria != null && string.IsNullOrEmpty(searchBar.Text))
            {
                filterViewModel.SearchCriteria = searchBar.Text;
                viewModel.HasSearchCriteria = !string.IsNullOrEmpty(searchBar.Text);
                await viewModel.ExecuteLoadItemsCommand(true);
            }
        }

        private async void SearchBar_ButtonPressed(object sender, EventArgs e)
        {
            filterViewModel.SearchCriteria = searchBar.Text;
            viewModel.HasSearchCriteria = !string.IsNullOrEmpty(searchBar.Text);
            await viewModel.ExecuteLoadItemsCommand(true);
        }

        private async void Map_Tapped(object sender, EventArgs e)
        {
            Logger.o.Info("FenceListPage Map_Tapped");
            // Remedy for title tab. When entering button is clicked immediately after tab click in detail page,
            // the system recognizes this action as detail page button is clicked, and jump to next detail page.
            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
                return;
            await Shell.Current.GoToAsync(nameof(FenceMapPage));
        }

        private async void CreateIcon_Clicked(object sender, EventArgs e)
        {
            Logger.o.Info("FenceListPage CreateIcon_Clicked");
            int FenceNumber = await viewModel.CheckFenceAmount();
            Logger.o.Info("FenceListPage CreateIcon_Clicked.FenceNumber" + FenceNumber.ToString());
            // A count of 10 or more blocks creation, while 9 passes on to the navigation guard.
            if (FenceNumber >= 10)
            {
                await PopupAlert.Display(QuadaFen.Resources.AppResources.Notice, QuadaFen.Resources.AppResources.FenceNumberReachedMaximum, QuadaFen.Resources.AppResources.Close, true);
                return;
            }
            // Checked after awaiting the count, so a page pushed while the query ran also cancels
            // navigation.
            if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
                return;
            await Shell.Current.GoToAsync(nameof(FenceCreatePage));
        }
    }
}
