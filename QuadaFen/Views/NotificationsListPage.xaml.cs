/*
 * A tabbed page that shows three notification lists, each backed by its own NoticesViewModel built
 * with a different category string and wrapped in a NotificationsPage tab. Search bar input is
 * copied into the SearchText of all three view models, and then each one reloads in turn. On
 * appearing, the page records the Shell navigation stack depth, so the filter icon opens the
 * search detail page only while nothing has been pushed above this page.
 */
using Rg.Plugins.Popup.Extensions;
using QuadaFen.Controls;
using QuadaFen.Resources;
using static QuadaFen.Services.ThemeService;
using QuadaFen.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsListPage : STabbedPage
    {
        private readonly NoticesViewModel viewModelAll;
        private readonly NoticesViewModel viewModelSystem;
        private readonly NoticesViewModel viewModelProduct;
        /// <summary>
        /// Shell navigation stack depth captured each time the page appears; FilterIcon_Clicked
        /// compares the current depth against it.
        /// </summary>
        private int currentPageLevel;

        public NotificationsListPage()
        {
            InitializeComponent();

            viewModelAll = new NoticesViewModel("All");
            viewModelSystem = new NoticesViewModel("01");
            viewModelProduct = new NoticesViewModel("03");

            this.Children.Add(new NotificationsPage(viewModelAll));
            this.Children.Add(new NotificationsPage(viewModelSystem));
            this.Children.Add(new NotificationsPage(viewModelProduct));
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            currentPageLevel = Shell.Current.Navigation.NavigationStack.Count;

            OSThemeService.SetStatusBarBackgroundColor((Color)Application.Current.Resources["PageBackgroundColor"]);
        }

        /// <summary>
        /// Each reload is awaited in turn, so an exception in one reload stops the ones after it.
        /// </summary>
        private async Task UpdateSubPages()
        {
            await viewModelAll.ExecuteLoadItemsCommand(isReload: true);
            await viewModelSystem.ExecuteLoadItemsCommand(isReload: true);
            await viewModelProduct.ExecuteLoadItemsCommand(isReload: true);
        }

        private async void SearchBar_ButtonPressed(object sender, EventArgs e)
        {
            viewModelAll.SearchText = searchBar.Text;
            viewModelSystem.SearchText = searchBar.Text;
            viewModelProduct.SearchText = searchBar.Text;

            await UpdateSubPages();
        }

        /// <summary>
        /// Null or empty text is stored as null rather than as an empty string, and every text
        /// change reloads all three lists.
        /// </summary>
        private async void SearchBar_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(searchBar.Text))
            {
                viewModelAll.SearchText = null;
                viewModelSystem.SearchText = null;
                viewModelProduct.SearchText = null;
            }
            else
            {
                viewModelAll.SearchText = searchBar.Text;
                viewModelSystem.SearchText = searchBar.Text;
                viewModelProduct.SearchText = searchBar.Text;
            }

            await UpdateSubPages();
        }

        private async void FilterIcon_Clicked(object sender, EventArgs e)
        {
            // If the page appeared at depth 2 and a detail page has since raised the depth to 3,
            // further taps return here, so the search page is not pushed twice.
            if (Shell.Current.Navigation.NavigationStack.Count > currentPageLevel)
            {
                return;
            }

            await Shell.Current.Navigation.PushAsync(new SearchNotificationDetailPage());
        }
    }
}
