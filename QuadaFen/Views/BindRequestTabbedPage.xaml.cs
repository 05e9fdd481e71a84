/*
 * Shows bind requests in four tabs, each a list page whose view model is built with a different
 * code string but shares one filter view model. The search bar and the filter dialog both write
 * into that shared filter and then reload every tab in turn, so all tabs show results for the same
 * criteria. A tap-interval check keeps quick repeated taps from opening the filter dialog twice.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using QuadaFen.Resources;
using QuadaFen.Util;
using QuadaFen.ViewModels;

namespace QuadaFen.Views
{
    public partial class BindRequestTabbedPage : Controls.STabbedPage
    {
        /// <summary>
        /// Time of the last accepted filter tap; null until the first tap, so the first tap always
        /// goes through.
        /// </summary>
        private DateTime? lastTapTime;
        private BindRequestFilterViewModel bindRequestFilterViewModel;
        private BindRequestListViewModel viewModelAll;
        private BindRequestListViewModel viewModelWaitingApproval;
        private BindRequestListViewModel viewModelApproved;
        private BindRequestListViewModel viewModelRejected;

        public BindRequestTabbedPage()
        {
            Logger.o.Info("BindRequestTabbedPage");
            InitializeComponent();

            // One filter instance is passed to all four list view models, so a change made here
            // reaches every tab's next load.
            bindRequestFilterViewModel = new BindRequestFilterViewModel();
            viewModelAll = new BindRequestListViewModel("", bindRequestFilterViewModel);
            viewModelWaitingApproval = new BindRequestListViewModel("30", bindRequestFilterViewModel);
            viewModelApproved = new BindRequestListViewModel("10", bindRequestFilterViewModel);
            viewModelRejected = new BindRequestListViewModel("20", bindRequestFilterViewModel);
            this.Children.Add(new BindRequestListPage(viewModelAll));
            this.Children.Add(new BindRequestListPage(viewModelWaitingApproval));
            this.Children.Add(new BindRequestListPage(viewModelApproved));
            this.Children.Add(new BindRequestListPage(viewModelRejected));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        /// <summary>
        /// Copies the search bar text into the shared filter first, then awaits each tab's load one
        /// after another rather than in parallel.
        /// </summary>
        async private Task UpdateSubPages()
        {
            bindRequestFilterViewModel.SearchCriteria = searchBar.Text;
            await viewModelAll.ExecuteLoadItemsCommand(true);
            await viewModelWaitingApproval.ExecuteLoadItemsCommand(true);
            await viewModelApproved.ExecuteLoadItemsCommand(true);
            await viewModelRejected.ExecuteLoadItemsCommand(true);

        }
        async private void SearchBar_TextChanged(object sender, EventArgs e)
        {
            // Reloads only when the box is cleared after criteria were applied at least once;
            // ordinary typing waits for the search button.
            if (bindRequestFilterViewModel.SearchCriteria != null && string.IsNullOrEmpty(searchBar.Text))
            {
                await UpdateSubPages();
            }
        }
        async private void SearchBar_ButtonPressed(object sender, EventArgs e)
        {
            await UpdateSubPages();
        }
        async private void FilterIcon_Clicked(object sender, EventArgs e)
        {
            if (lastTapTime != null)
            {
                // Example: with an interval of 500 ms, a tap 300 ms after the last accepted one
                // returns here, before the stored time is updated.
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > System.DateTime.Now)
                {
                    return;
                }
            }
            lastTapTime = System.DateTime.Now;

            bool apply = await BindRequestFilterPage.DisplayAsync(bindRequestFilterViewModel);

            // The icon changes and the tabs reload only when the dialog returns true; the icon
            // reflects only whether a dealer is set.
            if (apply)
            {
                if (string.IsNullOrEmpty(bindRequestFilterViewModel.Dealer))
                {
                    FilterIcon.IconImageSource = "toolbar_filter0";
                }
                else
                {
                    FilterIcon.IconImageSource = "toolbar_filter1";
                }
                await UpdateSubPages();
            }
        }
    }
}
