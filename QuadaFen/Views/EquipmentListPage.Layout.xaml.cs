/*
 * Builds the equipment list page in code: converters and button styles go into page resources
 * first, then a header with search box, map link, bound device counts and a notice, a three-button
 * status tab strip, a list view and an empty-state refresh view. The HasValue binding shows the
 * list or, inverted, the empty state.
 */
using QuadaFen.Consts;
using QuadaFen.Controls;
using QuadaFen.Converter;
using QuadaFen.Models;
using QuadaFen.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuadaFen.Views
{
    public partial class EquipmentListPage : ContentPage
    {
        ToolbarItem FilterIcon;
        SearchBarNoCancel searchBar;
        Frame Lane;
        Button All;
        Button Connected;
        Button NotConnected;
        ListView EquipmentListView;
        Label TipsLabel;
        Button CreateBindRequestButton;

        private void InitializeComponent()
        {
            var oppositeBoolConverter = new OppositeBoolConverter();
            Resources = new ResourceDictionary
            {
                { "oppositeBoolConverter", oppositeBoolConverter },
                { "machineTypeImagePathConverter", new MachineTypeImagePathConverter() },
                { "StatusLabelConverter", new StatusLabelConverter() },
                { "StatusBoxViewListConverter", new StatusBoxViewListConverter() },
                { "isNullConverter", new IsNullConverter() },
                { "IsNullConverterEq", new IsNullConverterEq() }
            };
            Resources.Add(new Style(typeof(Label)) { BasedOn = FindStyle("equipmentListLabel") });
            Resources.Add("createBindRequestButton", new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.FontSizeProperty, Value = 16d },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(16) },
                    new Setter { Property = Button.TextColorProperty, Value = new DynamicResource("CreateRequestTextColor") },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("CreateRequestBackgroundColor") },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.StartAndExpand },
                    new Setter { Property = Button.CornerRadiusProperty, Value = 6 },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(20, 10) }
                }
            });
            Resources.Add("TabStyle", new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.BorderColorProperty, Value = Color.FromHex("#F2F2F2") },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Button.TextColorProperty, Value = new DynamicResource("SecondButtonUnselectColor") },
                    new Setter { Property = Button.CornerRadiusProperty, Value = 7 },
                    new Setter { Property = Button.FontSizeProperty, Value = 12d },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 36d }
                }
            });

            SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");
            Title = AppResources.EquipmentManagementList;
            Shell.SetTabBarIsVisible(this, false);

            FilterIcon = new ToolbarItem
            {
                IconImageSource = "toolbar_filter0",
                Order = ToolbarItemOrder.Primary,
                Priority = 0
            };
            FilterIcon.Clicked += FilterIcon_Clicked;
            ToolbarItems.Add(FilterIcon);

            var headerGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var searchRow = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) }
                }
            };
            var searchFrame = new Frame
            {
                Style = FindStyle("searchFrame"),
                Margin = new Thickness(20, 15, 20, 10)
            };
            var searchGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = new GridLength(30) } }
            };
            searchBar = new SearchBarNoCancel
            {
                Style = FindStyle("searchEntry"),
                Placeholder = AppResources.EquipmentSearch
            };
            searchBar.TextChanged += SearchBar_TextChanged;
            searchBar.SearchButtonPressed += SearchBar_ButtonPressed;
            searchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding("Text", source: searchBar));
            searchGrid.Children.Add(searchBar, 0, 0);
            searchFrame.Content = searchGrid;
            searchRow.Children.Add(searchFrame, 0, 0);

            var mapGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            var mapTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            mapTap.Tapped += Map_Tapped;
            mapGrid.GestureRecognizers.Add(mapTap);
            mapGrid.Children.Add(new Image
            {
                Source = "equipment_map",
                WidthRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 15, 0, 0)
            }, 0, 0);
            mapGrid.Children.Add(new Label
            {
                Text = AppResources.Map,
                FontSize = 10,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            }, 0, 1);
            searchRow.Children.Add(mapGrid, 1, 0);
            headerGrid.Children.Add(searchRow, 0, 0);

            var summaryGrid = new Grid
            {
                Margin = new Thickness(20, 5, 20, 30),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(80) },
                    new RowDefinition { Height = new GridLength(25) }
                }
            };
            var countGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, -5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            countGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");

            var totalColor = Color.FromHex("#4EA1FF");
            var onlineColor = Color.FromHex("#2CA496");
            var othersColor = Color.FromHex("#ADACB1");

            var totalCountLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                TextColor = totalColor
            };
            totalCountLabel.SetBinding(Label.TextProperty, "Count");
            countGrid.Children.Add(totalCountLabel, 0, 0);
            countGrid.Children.Add(new Label
            {
                Text = AppResources.DeviceNumber,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                TextColor = totalColor,
                Margin = new Thickness(0, -5, 0, 0)
            }, 0, 1);

            var onlineCountLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                TextColor = onlineColor
            };
            onlineCountLabel.SetBinding(Label.TextProperty, "OnlineCount");
            countGrid.Children.Add(onlineCountLabel, 1, 0);
            countGrid.Children.Add(new Label
            {
                Text = AppResources.Online,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                TextColor = onlineColor,
                Margin = new Thickness(0, -5, 0, 0)
            }, 1, 1);

            var offlineCountLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                TextColor = othersColor
            };
            offlineCountLabel.SetBinding(Label.TextProperty, "OfflineCount");
            countGrid.Children.Add(offlineCountLabel, 2, 0);
            countGrid.Children.Add(new Label
            {
                Text = AppResources.Others,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                TextColor = othersColor,
                Margin = new Thickness(0, -5, 0, 0)
            }, 2, 1);
            summaryGrid.Children.Add(countGrid, 0, 0);

            var noticeGrid = new Grid
            {
                Margin = new Thickness(0),
                RowDefinitions = { new RowDefinition { Height = new GridLength(25) } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(30) },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            noticeGrid.Children.Add(new BoxView { BackgroundColor = Color.FromHex("#F8FBFF") }, 0, 3, 0, 1);
            noticeGrid.Children.Add(new Image
            {
                WidthRequest = 20,
                HeightRequest = 20,
                Source = "equipment_warning",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 5, 0, 5)
            }, 0, 0);
            noticeGrid.Children.Add(new Label
            {
                Text = AppResources.OnlineOfflineNoSupportBox,
                FontSize = 10,
                Margin = new Thickness(-10, -5, 0, 0),
                TextColor = othersColor
            }, 1, 0);
            summaryGrid.Children.Add(noticeGrid, 0, 1);
            headerGrid.Children.Add(summaryGrid, 0, 2);

            Lane = new Frame
            {
                Margin = new Thickness(20, 45, 20, 10),
                Padding = new Thickness(0),
                HasShadow = false,
                CornerRadius = 8.91f,
                VerticalOptions = LayoutOptions.Center
            };
            Lane.SetDynamicResource(VisualElement.BackgroundColorProperty, "OrderTakenStatusBackgroundColor");
            var laneGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            All = new Button
            {
                Margin = new Thickness(2, 2, 0, 2),
                Text = AppResources.All,
                Style = FindStyle("TabStyle")
            };
            All.Clicked += All_Clicked;
            All.Triggers.Add(CreateTabTrigger("All"));
            laneGrid.Children.Add(All, 0, 0);

            Connected = new Button
            {
                Margin = new Thickness(0, 2, 0, 2),
                Text = AppResources.Connected,
                Style = FindStyle("TabStyle")
            };
            Connected.Clicked += Connected_Clicked;
            Connected.Triggers.Add(CreateTabTrigger("Connnected"));
            laneGrid.Children.Add(Connected, 1, 0);

            NotConnected = new Button
            {
                Margin = new Thickness(0, 2, 2, 2),
                Text = AppResources.Disconnected,
                Style = FindStyle("TabStyle")
            };
            NotConnected.Clicked += NotConnected_Clicked;
            NotConnected.Triggers.Add(CreateTabTrigger("NotConnected"));
            laneGrid.Children.Add(NotConnected, 2, 0);
            Lane.Content = laneGrid;

            EquipmentListView = new ListView
            {
                SelectionMode = ListViewSelectionMode.None,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent,
                ItemTemplate = new DataTemplate(new EquipmentItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate),
                FooterTemplate = new DataTemplate(LoadDataTemplate)
            };
            EquipmentListView.SetBinding(ListView.RefreshCommandProperty, "ReloadItemsCommand");
            EquipmentListView.SetBinding(VisualElement.IsVisibleProperty, "HasValue");
            EquipmentListView.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
            EquipmentListView.SetBinding(ListView.ItemsSourceProperty, "EquipmentListItems");
            EquipmentListView.SetBinding(ListView.FooterProperty, ".");
            EquipmentListView.ItemAppearing += ListView_ItemAppearing;

            var refreshView = new RefreshView
            {
                IsEnabled = true,
                Padding = new Thickness(0, 20)
            };
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy");
            refreshView.SetBinding(RefreshView.CommandProperty, "ReloadItemsCommand");
            refreshView.SetBinding(VisualElement.IsVisibleProperty, "HasValue", converter: oppositeBoolConverter);

            var emptyLayout = new StackLayout { Padding = new Thickness(0, 50, 0, 0) };
            var noDataImage = new Image
            {
                Source = "global_nodata",
                HorizontalOptions = LayoutOptions.Center
            };
            noDataImage.SetBinding(VisualElement.IsVisibleProperty, "IsBusy", converter: oppositeBoolConverter);
            emptyLayout.Children.Add(noDataImage);

            TipsLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(10),
                FontSize = 17
            };
            TipsLabel.SetBinding(VisualElement.IsVisibleProperty, "IsBusy", converter: oppositeBoolConverter);
            TipsLabel.SetBinding(Label.TextProperty, "ListTips");
            TipsLabel.SetDynamicResource(Label.TextColorProperty, "EquipmentNoDeviceTextColor");
            emptyLayout.Children.Add(TipsLabel);

            CreateBindRequestButton = new Button
            {
                Text = AppResources.EquipmentCreateBindRequest,
                Style = FindStyle("createBindRequestButton"),
                IsVisible = false
            };
            CreateBindRequestButton.Clicked += CreateBindRequestButton_Clicked;
            CreateBindRequestButton.Triggers.Add(new MultiTrigger(typeof(Button))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("IsBusy"), Value = "False" },
                    new BindingCondition { Binding = new Binding("IsOffline"), Value = "False" },
                    new BindingCondition { Binding = new Binding("HasSearchCriteria"), Value = "False" },
                    new BindingCondition { Binding = new Binding("MinorEndCustomer"), Value = "False" }
                },
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                }
            });
            emptyLayout.Children.Add(CreateBindRequestButton);

            refreshView.Content = new ScrollView { Content = emptyLayout };

            var root = new StackLayout();
            root.Children.Add(headerGrid);
            root.Children.Add(Lane);
            root.Children.Add(EquipmentListView);
            root.Children.Add(refreshView);
            Content = root;
        }

        Style FindStyle(string key)
        {
            // Page-level styles are checked first, so keys such as TabStyle resolve locally and
            // other keys fall back to application resources.
            if (Resources.TryGetValue(key, out object value))
                return (Style)value;
            return (Style)Application.Current.Resources[key];
        }

        static DataTrigger CreateTabTrigger(string status)
        {
            // Highlights a tab while the bound EquipmentStatus equals the given text.
            return new DataTrigger(typeof(Button))
            {
                Binding = new Binding("EquipmentStatus"),
                Value = status,
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("OrderTakenStatusColor") },
                    new Setter { Property = Button.TextColorProperty, Value = new DynamicResource("SecondButtonTextSelectedColor") },
                    new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold }
                }
            };
        }
    }
}
