using QuadaFen.Util;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    /// <summary>
    /// One tab of NotificationsListPage: the notices of one type, paged by the view model it is
    /// given.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        private readonly NoticesViewModel noticesViewModel;

        public NotificationsPage(NoticesViewModel viewModel)
        {
            Logger.o.Info("NotificationsPage");
            InitializeComponent();
            BindingContext = noticesViewModel = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            noticesViewModel.OnAppearing();
        }

        void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // The next page is asked for when one of the last two rows appears.
            if ((e.ItemIndex + 2) > noticesViewModel.Items.Count)
            {
                noticesViewModel.LoadNextPageCommand.Execute(null);
            }
        }
    }
}
