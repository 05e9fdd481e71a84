/*
 * Builds the fence list page in code: after the XAML loads, a new list view model becomes the
 * binding context, and the list's items, pull-to-refresh, visibility and footer tips are bound to
 * it.
 */
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FenceListPage : ContentPage
    {
        public FenceListPage()
        {
            InitializeComponent();
            BindingContext = new FenceListViewModel();
            ApplyBindings();
        }

        private void ApplyBindings()
        {
            FenceListView.SetBinding(ListView.ItemsSourceProperty, nameof(FenceListViewModel.ListItems));
            FenceListView.SetBinding(ListView.RefreshCommandProperty, nameof(FenceListViewModel.ReloadItemsCommand));
            // Two-way, so a pull sets IsBusy on the view model, and the view model clearing it
            // ends the refresh spinner.
            FenceListView.SetBinding(ListView.IsRefreshingProperty, nameof(FenceListViewModel.IsBusy), BindingMode.TwoWay);
            // When HasValue is false the whole list hides, footer included.
            FenceListView.SetBinding(VisualElement.IsVisibleProperty, nameof(FenceListViewModel.HasValue));

            var tipsLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            tipsLabel.SetBinding(Label.TextProperty, nameof(FenceListViewModel.ListTips));
            FenceListView.Footer = tipsLabel;
        }
    }
}
