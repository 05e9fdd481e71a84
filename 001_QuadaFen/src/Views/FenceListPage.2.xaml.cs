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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FenceListPage : ContentPage
    {
        FenceListViewModel viewModel;

        private ToolbarItem CreateIcon;
        private SearchBarNoCancel searchBar;
        private ListView FenceListView;

        public FenceListPage()
        {
            InitializeComponent();
            // The view model has to exist before the bindings built in InitializeComponent can
            // resolve.
            this.BindingContext = viewModel = new FenceListViewModel();
        }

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
            FenceListView.ItemTemplate = new DataTemplate(CreateFenceItemCell);
            FenceListView.FooterTemplate = new DataTemplate(CreateFooterView);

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

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The view model decides whether a reload is needed, so coming back from the create or
            // map screens does not always refetch.
            viewModel.CheckAndReloadItemsIfNeeded();
        }

        async void Map_Tapped(object sender, EventArgs e)
        {
            try
            {
              // This assumes the page sits two levels below a Shell whose current item is a
              // TabbedPage. Any other parent chain makes the casts throw, and the catch below logs
              // that.
              await  ((TabbedPage)(((Shell)this.Parent.Parent).CurrentItem)).CurrentPage.Navigation.PushAsync(new FenceMapPage());
            }
            catch (Exception ex)
            {
                LogHelper.Logger.Error("Exception At FenceListPage Map_Tapped: " + ex.ToString() + Environment.NewLine);
            }
        }

        private async void CreateIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Navigation is blocked while a load or refresh is in progress.
                if (viewModel != null && !viewModel.IsBusy)
                {
                    await Shell.Current.GoToAsync($"CreateFencePage");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Logger.Error("Exception At FenceListPage CreateIcon_Clicked: " + ex.ToString() + Environment.NewLine);
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Clearing the text resets the list only when no search is running, so a reload
                // never overlaps an active query.
                if (string.IsNullOrEmpty((sender as SearchBar).Text) 
                    && !viewModel.IsSearchActive)
                {
                    viewModel.ClearSearchCommand.Execute(null);
                    // When the list is empty this scrolls to null.
                    FenceListView.ScrollTo(viewModel.ListItems.FirstOrDefault(), ScrollToPosition.Start, false);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Logger.Error("Exception At FenceListPage SearchBar_TextChanged: " + ex.ToString() + Environment.NewLine);
            }
        }

        private void SearchBar_ButtonPressed(object sender, EventArgs e)
        {
            try
            {
                // An empty query is ignored here. Clearing is handled by the text-changed handler
                // instead.
                if (!string.IsNullOrEmpty((sender as SearchBar).Text)
                    && !viewModel.IsSearchActive)
                {
                    viewModel.SearchGridListCommand.Execute((sender as SearchBar).Text);
                    FenceListView.ScrollTo(viewModel.ListItems.FirstOrDefault(), ScrollToPosition.Start, false);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Logger.Error("Exception At FenceListPage SearchBar_ButtonPressed: " + ex.ToString() + Environment.NewLine);
            }
        }

        void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                // Paging starts when the second-to-last item appears, so the next page loads
                // before the user reaches the end. With fewer than two items the index is
                // negative, and the catch below logs the exception.
                if (e.Item == viewModel.ListItems[viewModel.ListItems.Count - 2] && viewModel.HasMorePages)
                {
                    viewModel.IsLoadingMore = true;
                    viewModel.NextPage();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Logger.Error("Exception At FenceListPage ListView_ItemAppearing: " + ex.ToString() + Environment.NewLine);
            }
        }
    }
     
}
