/*
 * Builds the row template for the fence list: each row is a card with a headline (fence ID and
 * name) and a detail section (status and equipment count) that is shown only while the item's
 * IsUnfold is true. Taps on the headline and on the detail area go to the HeadlineTapped and
 * ItemTapped commands of the nearest ancestor FenceListViewModel, with the row's item as the
 * parameter. Styles and converters are looked up through GetResource, which checks the page's own
 * resources first and then the application's.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Button = Xamarin.Forms.Button;
using QuadaFen.ViewModels;
using System.Collections.Generic;
using QuadaFen.Models;
using System.Threading.Tasks;
using QuadaFen.Consts;
using QuadaFen.Controls;
using QuadaFen.Resources;
using Newtonsoft.Json;
using System.Linq;

namespace QuadaFen.Views
{
    public partial class FenceListPage : ContentPage
    {
        //查找页面或应用的资源
        object GetResource(string key)
        {
            // A key defined on the page shadows an application resource with the same key.
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }
            // Reached when the page has no resources or the key is not among them, so the key must
            // exist at application level.
            return Application.Current.Resources[key];
        }

        //围栏列表项模板
        DataTemplate CreateFenceItemTemplate()
        {
            // The factory lambda runs once for each cell the list creates, so every row gets its
            // own controls and gesture recognizers and nothing is shared between rows.
            return new DataTemplate(() =>
            {
                //标题行
                var headlineTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The cell's binding context is the fence item, so the command is found by walking
                // up to the first ancestor whose binding context is a FenceListViewModel.
                headlineTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("HeadlineTapped", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(FenceListViewModel))));
                // The "." path passes the whole bound item, not one property, as the command
                // parameter.
                headlineTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var headlineBox = new BoxView();
                // The box spans all four headline columns and is added to the grid first, so it is
                // drawn as the background behind the title and arrow.
                Grid.SetColumn(headlineBox, 0);
                Grid.SetColumnSpan(headlineBox, 4);
                // A dynamic resource, unlike a one-time lookup, updates the colour if the
                // "EquipmentBoxViewColor" resource is replaced later.
                headlineBox.SetDynamicResource(VisualElement.BackgroundColorProperty, "EquipmentBoxViewColor");

                var fenceIdLabel = new Label
                {
                    Padding = new Thickness(10, 10, 0, 10),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 17
                };
                // The format adds a separator after the ID, so FenceID 12 shows as "12 -" followed
                // by the name label.
                fenceIdLabel.SetBinding(Label.TextProperty, new Binding("FenceID", stringFormat: "{0} -"));

                var fenceNameLabel = new Label
                {
                    Padding = new Thickness(0, 10, 0, 10),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 17
                };
                fenceNameLabel.SetBinding(Label.TextProperty, new Binding("FenceName"));

                var titleLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetColumn(titleLayout, 0);
                titleLayout.Children.Add(fenceIdLabel);
                titleLayout.Children.Add(fenceNameLabel);

                // Created hidden, and nothing in this template binds or changes its visibility.
                var headlineArrow = new Image
                {
                    Source = "global_rightarrow",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 0),
                    IsVisible = false
                };
                Grid.SetColumn(headlineArrow, 3);

                // Columns are Auto, star, star, Auto: the title sits in column 0 and the arrow in
                // column 3, pinned to the right edge.
                var headlineGrid = new Grid
                {
                    StyleId = "HeadlineGrid",
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                Grid.SetRow(headlineGrid, 0);
                headlineGrid.GestureRecognizers.Add(headlineTap);
                headlineGrid.Children.Add(headlineBox);
                headlineGrid.Children.Add(titleLayout);
                headlineGrid.Children.Add(headlineArrow);

                //展开的详情
                var itemTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                itemTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("ItemTapped", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(FenceListViewModel))));
                itemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var statusTitleLabel = new Label { FontSize = 12, Text = AppResources.FenceStatusColon };
                Grid.SetRow(statusTitleLabel, 0);
                Grid.SetColumn(statusTitleLabel, 0);

                var statusLabel = new Label { FontSize = 12 };
                Grid.SetRow(statusLabel, 0);
                Grid.SetColumn(statusLabel, 1);
                // The resource is cast directly, so if "isNullConverter" holds something other
                // than an IValueConverter, the cast throws when the template is built.
                statusLabel.SetBinding(Label.TextProperty, new Binding("FenceStatus", converter: (IValueConverter)GetResource("isNullConverter")));

                var equipmentTitleLabel = new Label { FontSize = 12, Text = AppResources.NumberOfEquipmentColon };
                Grid.SetRow(equipmentTitleLabel, 1);
                Grid.SetColumn(equipmentTitleLabel, 0);

                var equipmentLabel = new Label { FontSize = 12 };
                Grid.SetRow(equipmentLabel, 1);
                Grid.SetColumn(equipmentLabel, 1);
                equipmentLabel.SetBinding(Label.TextProperty, new Binding("Numberofequipment", converter: (IValueConverter)GetResource("isNullConverter")));

                var itemArrow = new Image
                {
                    Source = "global_rightarrow",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(itemArrow, 0);
                Grid.SetColumn(itemArrow, 3);
                // The arrow spans both rows, so it is centred vertically between the status line
                // and the equipment line.
                Grid.SetRowSpan(itemArrow, 2);

                // Columns are 1.2 star, Auto, 1.5 star, Auto: the captions sit in column 0, the
                // values in column 1, and the arrow in column 3.
                var itemGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                // Placed in row 0 of detailGrid; this template puts nothing in detailGrid's second
                // row.
                Grid.SetRow(itemGrid, 0);
                itemGrid.GestureRecognizers.Add(itemTap);
                itemGrid.Children.Add(statusTitleLabel);
                itemGrid.Children.Add(statusLabel);
                itemGrid.Children.Add(equipmentTitleLabel);
                itemGrid.Children.Add(equipmentLabel);
                itemGrid.Children.Add(itemArrow);

                var detailGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(0, 0, 10, 10)
                };
                Grid.SetRow(detailGrid, 1);
                // While IsUnfold is false, the whole detail section is hidden and only the
                // headline shows.
                detailGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnfold"));
                detailGrid.Children.Add(itemGrid);

                var contentGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                contentGrid.Children.Add(headlineGrid);
                contentGrid.Children.Add(detailGrid);

                // Padding is assigned after Style, so this local value overrides any padding the
                // "FrameListItemOuter" style sets.
                var frame = new Frame
                {
                    Style = (Style)GetResource("FrameListItemOuter"),
                    Padding = 0,
                    Content = contentGrid
                };

                var outerLayout = new StackLayout { Style = (Style)GetResource("StackLayoutListItemOuter") };
                outerLayout.Children.Add(frame);

                // The list's item template must produce a Cell, so the view tree is wrapped in a
                // ViewCell.
                return new ViewCell { View = outerLayout };
            });
        }
    }
}
