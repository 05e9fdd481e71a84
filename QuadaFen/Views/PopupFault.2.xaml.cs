/*
 * Builds the fault popup in code: a refreshable fault list when HasValue is true, otherwise a
 * no-data message.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using QuadaFen.Converter;
using QuadaFen.Models;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupFault : PopupPage
    {
        /// <summary>
        /// Both views share the IsBusy and ReloadItemsCommand bindings.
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

            var labelStyle = new Style(typeof(Label))
            {
                BasedOn = (Style)Application.Current.Resources["equipmentListLabel"]
            };
            Resources.Add(labelStyle);

            var tabStyle = new Style(typeof(Button));
            tabStyle.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = Color.FromHex("#F2F2F2") });
            tabStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            tabStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("SecondButtonUnselectColor") });
            tabStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 7 });
            tabStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 12d });
            tabStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            tabStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 36d });
            Resources.Add("TabStyle", tabStyle);

            HasSystemPadding = false;
            Padding = new Thickness(0, 0, 0, 0);
            CloseWhenBackgroundIsClicked = true;

            Animation = new ScaleAnimation
            {
                DurationIn = 400,
                DurationOut = 300,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinIn,
                HasBackgroundAnimation = true,
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,
                ScaleIn = 1.2,
                ScaleOut = 0.8
            };

            var rootLayout = new StackLayout
            {
                WidthRequest = 400,
                HeightRequest = 500,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            SingleFaultListView = new ListView
            {
                StyleId = "SingleFaultListView",
                SelectionMode = ListViewSelectionMode.None,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent
            };
            SingleFaultListView.SetBinding(ListView.RefreshCommandProperty, new Binding("ReloadItemsCommand"));
            SingleFaultListView.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasValue"));
            SingleFaultListView.SetBinding(ListView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.TwoWay));
            SingleFaultListView.SetBinding(ListView.ItemsSourceProperty, new Binding("ListItems"));
            SingleFaultListView.ItemAppearing += ListView_ItemAppearing;
            SingleFaultListView.SetBinding(ListView.FooterProperty, new Binding("."));
            rootLayout.Children.Add(SingleFaultListView);

            var refreshView = new RefreshView
            {
                IsEnabled = true,
                Padding = new Thickness(0, 20)
            };
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsBusy"));
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("ReloadItemsCommand"));
            refreshView.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasValue", converter: oppositeBoolConverter));

            var noDataLayout = new StackLayout
            {
                Padding = new Thickness(0, 50, 0, 0)
            };

            var noDataImage = new Image
            {
                Source = ImageSource.FromFile("global_nodata"),
                HorizontalOptions = LayoutOptions.Center
            };
            noDataImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", converter: oppositeBoolConverter));
            noDataLayout.Children.Add(noDataImage);

            var tipsLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(10),
                FontSize = 17
            };
            tipsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", converter: oppositeBoolConverter));
            tipsLabel.SetBinding(Label.TextProperty, new Binding("ListTips"));
            tipsLabel.SetDynamicResource(Label.TextColorProperty, "EquipmentNoDeviceTextColor");
            noDataLayout.Children.Add(tipsLabel);

            refreshView.Content = new ScrollView { Content = noDataLayout };
            rootLayout.Children.Add(refreshView);

            Content = rootLayout;
        }
    }
}
