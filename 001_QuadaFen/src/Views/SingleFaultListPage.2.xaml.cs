using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuadaFen.Converter;
using QuadaFen.ViewModels;
using QuadaFen.Consts;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;
using NLog;
using QuadaFen.Models;
using QuadaFen.Controls;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleFaultListPage : ContentPage
    {
        public SingleFaultListPage()
        {
            try
            {
                // A failure here is shown and logged instead of thrown, so the page can still open
                // with partial or empty content.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                DisplayAlert("系统提示", ex.Message, StringHelper.GetString("kOK"));
                GlobalHelper.FileLogger().Error($"SingleFaultListPage: 异常捕获{ex.Message}\n");
            }
        }

        /// <summary>
        /// 构建页面布局
        /// </summary>
        private void InitializeComponent()
        {
            var oppositeBoolConverter = new OppositeBoolConverter();

            Resources = new ResourceDictionary();
            Resources.Add("oppositeBoolConverter", oppositeBoolConverter);
            Resources.Add("DateTimeLongConverter", new DateTimeLongConverter());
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

            SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackgroundColor");
            this.SetBinding(Page.TitleProperty, "Title");
            Shell.SetTabBarIsVisible(this, false);

            FilterIcon = new ToolbarItem
            {
                IconImageSource = "toolbar_filter0",
                Order = ToolbarItemOrder.Primary,
                Priority = 0
            };
            FilterIcon.Clicked += FilterIcon_Clicked;
            ToolbarItems.Add(FilterIcon);

            var rootLayout = new StackLayout();

            SingleFaultListView = new ListView
            {
                SelectionMode = ListViewSelectionMode.None,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent
            };
            SingleFaultListView.SetBinding(ListView.RefreshCommandProperty, "ReloadItemsCommand");
            SingleFaultListView.SetBinding(VisualElement.IsVisibleProperty, "HasValue");
            SingleFaultListView.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
            SingleFaultListView.SetBinding(ListView.ItemsSourceProperty, "ListItems");
            SingleFaultListView.ItemAppearing += ListView_ItemAppearing;
            SingleFaultListView.SetBinding(ListView.FooterProperty, ".");

            var itemTemplate = new DataTemplate();
            ((Xamarin.Forms.Internals.IDataTemplate)itemTemplate).LoadTemplate = new ItemDataTemplate
            {
                parentValues = new object[] { itemTemplate, SingleFaultListView, rootLayout, this },
                root = this
            }.LoadDataTemplate;
            SingleFaultListView.ItemTemplate = itemTemplate;

            var footerTemplate = new DataTemplate();
            ((Xamarin.Forms.Internals.IDataTemplate)footerTemplate).LoadTemplate = new FooterDataTemplate
            {
                parentValues = new object[] { footerTemplate, SingleFaultListView, rootLayout, this },
                root = this
            }.LoadDataTemplate;
            SingleFaultListView.FooterTemplate = footerTemplate;

            rootLayout.Children.Add(SingleFaultListView);

            var noDataImage = new Image
            {
                Source = "global_nodata",
                HorizontalOptions = LayoutOptions.Center
            };
            noDataImage.SetBinding(VisualElement.IsVisibleProperty, "IsBusy", converter: oppositeBoolConverter);

            var tipsLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(10),
                FontSize = 17
            };
            tipsLabel.SetBinding(VisualElement.IsVisibleProperty, "IsBusy", converter: oppositeBoolConverter);
            tipsLabel.SetBinding(Label.TextProperty, "ListTips");
            tipsLabel.SetDynamicResource(Label.TextColorProperty, "EquipmentNoDeviceTextColor");

            var noDataLayout = new StackLayout { Padding = new Thickness(0, 50, 0, 0) };
            noDataLayout.Children.Add(noDataImage);
            noDataLayout.Children.Add(tipsLabel);

            var refreshView = new RefreshView
            {
                IsEnabled = true,
                Padding = new Thickness(0, 20),
                Content = new ScrollView { Content = noDataLayout }
            };
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy");
            refreshView.SetBinding(RefreshView.CommandProperty, "ReloadItemsCommand");
            refreshView.SetBinding(VisualElement.IsVisibleProperty, "HasValue", converter: oppositeBoolConverter);

            rootLayout.Children.Add(refreshView);

            Content = rootLayout;
        }


        /// <summary>
        /// 跳转筛选页
        /// </summary>
        private async void FilterIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Navigation failures are logged only; the list page stays where it is.
                await Navigation.PushAsync(new SingleFaultListFilterPage(), true);
            }
            catch (Exception ex)
            {
                GlobalHelper.FileLogger().Error($"跳转过滤器异常 exception掉: {ex.Message}");
            }
        }


        /// <summary>
        /// 加载更多
        /// </summary>
        private void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                // ItemIndex can be -1 when the platform does not report a position, which never
                // matches the last row.
                var item = e?.ItemIndex;
                var lastcount = (this.BindingContext as FaultSingleListViewModel)?.ListItems.Count;

                // Only the last row loads more: with 20 items, appearing index 19 matches count 20
                // minus 1. If the binding context is not a FaultSingleListViewModel, lastcount is
                // null, the comparison is false and nothing loads.
                if (item == lastcount - 1)
                {
                    // 防止连续多次触发onappear
                    if (!(BindingContext as FaultSingleListViewModel).IsBusy)
                    {
                        (BindingContext as FaultSingleListViewModel).LoadMoreDataCommand.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Load-more errors are swallowed so that scrolling never crashes the page.
                GlobalHelper.FileLogger().Fatal($"{ex.Message}\n");
                Console.WriteLine($"异常报错{ex.Message}");
            }
        }
    }
}
