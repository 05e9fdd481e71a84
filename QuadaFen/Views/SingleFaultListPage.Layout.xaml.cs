/*
 * Builds the page in code: shared converters and styles, a filter toolbar button, and a
 * pull-to-refresh fault list that swaps with a no-data panel on HasValue.
 */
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
    public partial class SingleFaultListPage : ContentPage
    {
        ToolbarItem FilterIcon;
        /// <summary>
        /// Its footer binds to the whole binding context, so the footer template receives the view
        /// model itself.
        /// </summary>
        ListView SingleFaultListView;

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

            SingleFaultListView.ItemTemplate = new DataTemplate(CreateFaultItemCell);
            SingleFaultListView.FooterTemplate = new DataTemplate(LoadDataTemplate);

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
    }
}
