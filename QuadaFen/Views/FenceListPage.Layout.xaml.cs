/*
 * Builds the fence list page in code, toggling between a pull-to-refresh fence list and an
 * empty-state view by the bound HasValue flag.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuadaFen.Consts;
using QuadaFen.Models;
using QuadaFen.ViewModels;
using QuadaFen.Converter;
using QuadaFen.Controls;
using QuadaFen.Resources;

namespace QuadaFen.Views
{
    public partial class FenceListPage : ContentPage
    {
        private ToolbarItem CreateIcon;
        private SearchBarNoCancel searchBar;
        private ListView FenceListView;

        /// <summary>
        /// Both refresh surfaces bind to ReloadItemsCommand and IsBusy, so either triggers the same
        /// reload and spinner state.
        /// </summary>
        private void InitializeComponent()
        {
            var oppositeBoolConverter = new OppositeBoolConverter();

            Resources = new ResourceDictionary();
            Resources.Add("oppositeBoolConverter", oppositeBoolConverter);
            Resources.Add("faultGradeColorConverter", new FaultGradeColorConverter());
            Resources.Add("faultGradeTextConverter", new FaultGradeTextConverter());
            Resources.Add("machineTypeImagePathConverter", new MachineTypeImagePathConverter());
            Resources.Add("StatusLabelConverter", new StatusLabelConverter());
            Resources.Add("StatusBoxViewListConverter", new StatusBoxViewListConverter());
            Resources.Add("isNullConverter", new IsNullConverter());
            Resources.Add("IsNullConverterEq", new IsNullConverterEq());

            Resources.Add(new Style(typeof(Label))
            {
                BasedOn = (Style)Application.Current.Resources["equipmentListLabel"]
            });

            var tabStyle = new Style(typeof(Button));
            tabStyle.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = Color.FromHex("#F2F2F2") });
            tabStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            tabStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("SecondButtonUnselectColor") });
            tabStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 7 });
            tabStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 12d });
            tabStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            tabStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 36d });
            Resources.Add("TabStyle", tabStyle);

            SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");
            Title = AppResources.FenceManagement;
            Shell.SetTabBarIsVisible(this, false);

            CreateIcon = new ToolbarItem
            {
                IconImageSource = "toolbar_plus",
                Order = ToolbarItemOrder.Primary,
                Priority = 0
            };
            CreateIcon.Clicked += CreateIcon_Clicked;
            ToolbarItems.Add(CreateIcon);

            // Search bar and map link
            searchBar = new SearchBarNoCancel
            {
                Style = (Style)Application.Current.Resources["searchEntry"],
                Placeholder = AppResources.FenceListSearch
            };
            searchBar.TextChanged += SearchBar_TextChanged;
            searchBar.SearchButtonPressed += SearchBar_ButtonPressed;
            searchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding("Text", source: searchBar));

            var searchGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = new GridLength(30) } }
            };
            searchGrid.Children.Add(searchBar);

            var searchFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["searchFrame"],
                Margin = new Thickness(20, 15, 20, 10),
                Content = searchGrid
            };
            Grid.SetColumn(searchFrame, 0);

            var mapGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            Grid.SetColumn(mapGrid, 1);
            var mapTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            mapTap.Tapped += Map_Tapped;
            mapGrid.GestureRecognizers.Add(mapTap);

            var mapImage = new Image
            {
                Source = "equipment_map",
                WidthRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 15, 0, 0)
            };
            Grid.SetRow(mapImage, 0);
            mapGrid.Children.Add(mapImage);

            var mapLabel = new Label
            {
                Text = AppResources.Map,
                FontSize = 10,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            Grid.SetRow(mapLabel, 1);
            mapGrid.Children.Add(mapLabel);

            var headerGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) }
                }
            };
            Grid.SetRow(headerGrid, 0);
            headerGrid.Children.Add(searchFrame);
            headerGrid.Children.Add(mapGrid);

            var topGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            topGrid.Children.Add(headerGrid);

            // Fence list
            FenceListView = new ListView
            {
                SelectionMode = ListViewSelectionMode.None,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent
            };
            FenceListView.SetBinding(ListView.RefreshCommandProperty, "ReloadItemsCommand");
            FenceListView.SetBinding(VisualElement.IsVisibleProperty, "HasValue");
            FenceListView.SetBinding(ListView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.TwoWay));
            FenceListView.SetBinding(ListView.ItemsSourceProperty, "ListItems");
            FenceListView.ItemAppearing += ListView_ItemAppearing;
            FenceListView.SetBinding(ListView.FooterProperty, ".");
            FenceListView.ItemTemplate = CreateFenceItemTemplate();
            FenceListView.FooterTemplate = CreateFooterTemplate();

            // Empty list hint
            var noDataImage = new Image
            {
                Source = "global_nodata",
                HorizontalOptions = LayoutOptions.Center
            };
            noDataImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", converter: oppositeBoolConverter));

            var tipsLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(10),
                FontSize = 17
            };
            tipsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", converter: oppositeBoolConverter));
            tipsLabel.SetBinding(Label.TextProperty, "ListTips");
            tipsLabel.SetDynamicResource(Label.TextColorProperty, "EquipmentNoDeviceTextColor");

            var noDataLayout = new StackLayout
            {
                Padding = new Thickness(0, 50, 0, 0)
            };
            noDataLayout.Children.Add(noDataImage);
            noDataLayout.Children.Add(tipsLabel);

            var noDataRefreshView = new RefreshView
            {
                IsEnabled = true,
                Padding = new Thickness(0, 20),
                Content = new ScrollView { Content = noDataLayout }
            };
            noDataRefreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy");
            noDataRefreshView.SetBinding(RefreshView.CommandProperty, "ReloadItemsCommand");
            noDataRefreshView.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasValue", converter: oppositeBoolConverter));

            var rootLayout = new StackLayout();
            rootLayout.Children.Add(topGrid);
            rootLayout.Children.Add(FenceListView);
            rootLayout.Children.Add(noDataRefreshView);

            Content = rootLayout;
        }
    }
     
}
