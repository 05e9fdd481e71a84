/*
 * Shows the detail view for a notification search. The constructor builds a view model from the
 * site id and search key and makes it the page's binding context. It then builds a data template
 * for the loading, end-of-list and empty states, each shown or hidden by the view model's flags.
 * Converters and styles are looked up in the page resources first, then in the application
 * resources. When the carousel's current item appears and is a NotificationDetail, the view model
 * is told to refresh it.
 */
using QuadaFen.Services;
using QuadaFen.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuadaFen.Models;
using QuadaFen.Resources;

namespace QuadaFen.Views
{
    #region Search NotificationDetail Page
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchNotificationDetailPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor; OnItemAppearing sends refresh requests through it.
        /// </summary>
        private SearchNotificationDetailViewModel _vm;

        private DataTemplate dataTemplate;

        public SearchNotificationDetailPage(string siteId, string searchKey)
        {
            InitializeComponent();
            this._vm = new SearchNotificationDetailViewModel(siteId, searchKey);
            // The template's bindings carry no source of their own, so they resolve against this
            // view model through the binding context.
            this.BindingContext = _vm;

            #region Main Layout
            #region Prompt Empty Data Template
            // The factory runs each time the template is used, so resources are looked up then,
            // not when the page is built.
            dataTemplate = new DataTemplate(() =>
            {
                // If the key is found in neither resource dictionary, this is null and the
                // inverted bindings below get no converter.
                var oppositeBoolConverter = FindResource("oppositeBoolConverter") as IValueConverter;

                var loading = new ActivityIndicator()
                {
                    IsRunning = true,
                    Margin = new Thickness(20, 20, 20, 20)
                };
                loading.SetBinding(IsVisibleProperty, new Binding("IsLoadingNextPage"));

                var hasValueLayout = new StackLayout();
                var emptyDataView = new Label()
                {
                    Text = AppResources.NoMoreData,
                    Padding = 10,
                    HorizontalOptions = LayoutOptions.Center,
                };
                emptyDataView.SetBinding(IsVisibleProperty, new Binding("IsFullyLoaded"));
                hasValueLayout.Children.Add(emptyDataView);
                // The "no more data" label shows only when HasValue and IsFullyLoaded are both
                // true.
                hasValueLayout.SetBinding(IsVisibleProperty, new Binding("HasValue")); // only show prompt text if has record

                var noDataLayout = new StackLayout()
                {
                    Margin = new Thickness(20, 20, 20, 20)
                };
                // Uses the inverse of HasValue, so only one of this layout and hasValueLayout is
                // visible at a time.
                noDataLayout.SetBinding(IsVisibleProperty, new Binding("HasValue", converter: oppositeBoolConverter));

                var noDataImage = new Image()
                {
                    Source = "global_nodata",
                    HorizontalOptions = LayoutOptions.Center,
                };
                noDataImage.SetBinding(IsVisibleProperty, new Binding("IsBusy", converter: oppositeBoolConverter));
                noDataLayout.Children.Add(noDataImage);

                var noDataView = new Label()
                {
                    Text = AppResources.NoNoticeInfo,
                    Style = FindResource("LabelListNoData") as Style,
                };
                noDataView.SetBinding(IsVisibleProperty, new Binding("IsBusy", converter: oppositeBoolConverter));
                // While IsOffline matches, the label shows the network error text; otherwise it
                // falls back to NoNoticeInfo.
                var offlineTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsOffline"),
                    Value = "True",
                };
                offlineTrigger.Setters.Add(new Setter() { Property = Label.TextProperty, Value = AppResources.NetworkConnectionError });
                noDataView.Triggers.Add(offlineTrigger);
                noDataLayout.Children.Add(noDataView);

                var absoluteView = new StackLayout();
                absoluteView.Children.Add(loading);
                absoluteView.Children.Add(hasValueLayout);
                absoluteView.Children.Add(noDataLayout);
                return absoluteView;
            });
            #endregion
            #endregion
        }

        private object FindResource(string key)
        {
            object value;
            // Page resources win over application resources when both hold the key; null is
            // returned if neither has it.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Items that appear but are not the carousel's current item do not start a refresh.
            if (CarouselList.CurrentItem == e.Item)
            {
                if (e.Item is NotificationDetail)
                {
                    _vm.RefreshCurrentDetailItemCommand.Execute(null);
                }
            }
        }
        private void Grid_Focused(object sender, FocusEventArgs e)
        {

        }
    }
    #endregion
}
