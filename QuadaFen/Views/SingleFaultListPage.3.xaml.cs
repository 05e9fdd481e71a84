/*
 * Builds a page that shows the fault list or a loading-tips panel, depending on the view model's
 * HasValue.
 */
using Xamarin.Forms;
using QuadaFen.ViewModels;

namespace QuadaFen.Views
{
    public partial class SingleFaultListPage : ContentPage
    {
        private FaultSingleListViewModel viewModel;

        public SingleFaultListPage()
        {
            InitializeComponent();
            // Bindings made in InitializeComponent resolve against this view model once it is set.
            BindingContext = viewModel = new FaultSingleListViewModel();
        }

        private void InitializeComponent()
        {
            this.SetBinding(TitleProperty, "Title");

            FilterIcon = new ToolbarItem
            {
                Text = "筛选",
                IconImageSource = new FontImageSource()
            };
            ToolbarItems.Add(FilterIcon);

            // 故障列表
            var listRefreshView = new RefreshView();
            listRefreshView.SetBinding(RefreshView.CommandProperty, "ReloadItemsCommand");
            listRefreshView.SetBinding(VisualElement.IsVisibleProperty, "HasValue");
            listRefreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);

            SingleFaultListView = new ListView();
            SingleFaultListView.SetBinding(ListView.ItemsSourceProperty, "ListItems");
            listRefreshView.Content = SingleFaultListView;

            // 加载提示界面
            var tipsView = new ContentView();
            tipsView.SetBinding(BindableObject.BindingContextProperty, ".");

            var tipsRefreshView = new RefreshView();
            tipsRefreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
            tipsRefreshView.SetBinding(RefreshView.CommandProperty, "ReloadItemsCommand");

            var hasValueTrigger = new DataTrigger(typeof(RefreshView))
            {
                Binding = new Binding("HasValue"),
                Value = true
            };
            hasValueTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            tipsRefreshView.Triggers.Add(hasValueTrigger);

            var loadingIndicator = new ActivityIndicator();
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

            var tipsLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            tipsLabel.SetBinding(Label.TextProperty, "ListTips");

            tipsRefreshView.Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children = { loadingIndicator, tipsLabel }
            };
            tipsView.Content = tipsRefreshView;

            Content = new Grid
            {
                Children = { listRefreshView, tipsView }
            };
        }
    }
}
