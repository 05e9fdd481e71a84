using Rg.Plugins.Popup.Services;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.ViewModels;
using Xamarin.Forms;

namespace QuadaFen.Views
{
    public partial class IndexPage : ContentPage
    {
        /// <summary>
        /// Builds a new, independent tree on each call, so no two items share controls. The object
        /// return type matches the Func&lt;object&gt; factory shape that a DataTemplate constructor
        /// accepts.
        /// </summary>
        private object LoadEquipmentDataTemplate()
        {
            var root = new StackLayout
            {
                Style = (Style)FindStaticResource("StackLayoutListItemOuter")
            };

            var frame = new Frame
            {
                Style = (Style)FindStaticResource("FrameListItemOuter"),
                Padding = new Thickness(0)
            };

            // Only rows 0 and 1 receive children here; Auto rows with nothing in them take no
            // height.
            var outerGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            // Headline: model, serial number and markers
            var headlineGrid = new Grid
            {
                StyleId = "HeadlineGrid",
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            // Tapping anywhere on the headline, including the background box, sends HeadlineTapped
            // to the view model with this item.
            Grid.SetRow(headlineGrid, 0);
            headlineGrid.GestureRecognizers.Add(CreateTapGesture("HeadlineTapped"));

            // Spans all four headline columns and is added first, so it is drawn behind the title,
            // the markers and the arrow as a full-width band.
            var headlineBox = new BoxView();
            Grid.SetColumn(headlineBox, 0);
            Grid.SetColumnSpan(headlineBox, 4);
            // A dynamic resource rather than a fixed color, so a replaced EquipmentBoxViewColor
            // entry updates existing items.
            headlineBox.SetDynamicResource(VisualElement.BackgroundColorProperty, "EquipmentBoxViewColor");
            headlineGrid.Children.Add(headlineBox);

            var titleLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(titleLayout, 0);

            var modelLabel = new Label
            {
                Padding = new Thickness(10, 10, 0, 10),
                FontAttributes = FontAttributes.Bold,
                FontSize = 17
            };
            // Appends a separator after the model, so Model "X200" renders "X200 /" and the serial
            // label then follows on the same line.
            modelLabel.SetBinding(Label.TextProperty, new Binding("Model", stringFormat: "{0} /"));
            titleLayout.Children.Add(modelLabel);

            var serialLabel = new Label
            {
                Padding = new Thickness(0, 10, 0, 10),
                FontAttributes = FontAttributes.Bold,
                FontSize = 17
            };
            serialLabel.SetBinding(Label.TextProperty, new Binding("SerialNumber"));
            titleLayout.Children.Add(serialLabel);
            headlineGrid.Children.Add(titleLayout);

            var newImage = new Image
            {
                Source = "equipment_new",
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(newImage, 1);
            // The "new" marker shows only while the item's New property is true.
            newImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("New"));
            headlineGrid.Children.Add(newImage);

            var faultImage = new Image
            {
                Source = "fault_alert",
                HeightRequest = 16,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(faultImage, 2);
            faultImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFault"));
            headlineGrid.Children.Add(faultImage);

            // Starts hidden, and nothing in this method binds or changes its visibility.
            var headlineArrow = new Image
            {
                Source = "global_rightarrow",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0),
                IsVisible = false
            };
            Grid.SetColumn(headlineArrow, 3);
            headlineGrid.Children.Add(headlineArrow);

            outerGrid.Children.Add(headlineGrid);

            // Details, shown when the item is unfolded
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
            // Hides the info block and the jump buttons together while IsUnfold is false, leaving
            // only the headline.
            detailGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnfold"));

            // After the Auto columns are measured, the remaining width is split 0.9 : 1.5 between
            // the image column and the value column. With 240 units left, that gives 240 × 0.9 /
            // 2.4 = 90 for the image and 240 × 1.5 / 2.4 = 150 for the values.
            var infoGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(infoGrid, 0);
            // A separate recognizer from the headline's, so a tap on the info area sends
            // ItemTapped, not HeadlineTapped.
            infoGrid.GestureRecognizers.Add(CreateTapGesture("ItemTapped"));

            var typeImage = new Image
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(10, 0, 0, 0),
                Scale = 0.8
            };
            Grid.SetRow(typeImage, 0);
            Grid.SetColumn(typeImage, 0);
            // Spans all four rows of column 0 so the type icon is centered over the whole block.
            // The status grid, added later into row 3 of the same column, is drawn on top of it.
            Grid.SetRowSpan(typeImage, 4);
            // The converter turns EquipmentType into an image source. If the key is missing, the
            // binding gets no converter and the raw value is used as the source.
            typeImage.SetBinding(Image.SourceProperty, new Binding("EquipmentType",
                converter: (IValueConverter)FindStaticResource("machineTypeImagePathConverter")));
            infoGrid.Children.Add(typeImage);

            var statusGrid = new Grid();
            Grid.SetRow(statusGrid, 3);
            Grid.SetColumn(statusGrid, 0);

            // Same 60 × 20 footprint as the status label below, so the colored box works as the
            // label's background.
            var statusBox = new BoxView
            {
                HeightRequest = 20,
                WidthRequest = 60,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(statusBox, 0);
            Grid.SetRow(statusBox, 0);
            statusBox.SetBinding(BoxView.ColorProperty, new Binding("Status",
                converter: (IValueConverter)FindStaticResource("StatusBoxViewListConverter")));
            statusGrid.Children.Add(statusBox);

            var statusLabel = new Label
            {
                FontSize = 12,
                Margin = new Thickness(0, 2, 0, 0),
                Padding = new Thickness(0),
                HeightRequest = 20,
                WidthRequest = 60,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(statusLabel, 0);
            Grid.SetRow(statusLabel, 0);
            // Text and text color both come from Status, through the StatusLabelConverter resource
            // for the color. Because the label is added after the box in the same cell, it draws
            // over the box.
            statusLabel.SetBinding(Label.TextProperty, new Binding("Status"));
            statusLabel.SetBinding(Label.TextColorProperty, new Binding("Status",
                converter: (IValueConverter)FindStaticResource("StatusLabelConverter")));
            statusGrid.Children.Add(statusLabel);
            infoGrid.Children.Add(statusGrid);

            // Captions go in column 1 and values in column 2 of the same row, so each Auto caption
            // column lines up with the 1.5-star value column.
            var nameNoteCaption = CreateInfoLabel(0, 1);
            nameNoteCaption.Text = AppResources.NameNoteColon;
            infoGrid.Children.Add(nameNoteCaption);

            var nameNoteLabel = CreateInfoLabel(0, 2);
            nameNoteLabel.SetBinding(Label.TextProperty, new Binding("NameNote",
                converter: (IValueConverter)FindStaticResource("isNullConverter")));
            // Truncates long notes at the end so they stay on one line within the value column.
            nameNoteLabel.LineBreakMode = LineBreakMode.TailTruncation;
            infoGrid.Children.Add(nameNoteLabel);

            var totalHoursCaption = CreateInfoLabel(1, 1);
            totalHoursCaption.Text = AppResources.TotalHoursColon;
            infoGrid.Children.Add(totalHoursCaption);

            var totalHoursLabel = CreateInfoLabel(1, 2);
            totalHoursLabel.SetBinding(Label.TextProperty, new Binding("TotalHours",
                converter: (IValueConverter)FindStaticResource("isNullConverter")));
            infoGrid.Children.Add(totalHoursLabel);

            var locationCaption = CreateInfoLabel(2, 1);
            // The -5 top margin pulls the location row up, and the fixed 42 height gives room for
            // the word-wrapped address set below. Caption and value use the same settings so they
            // stay level.
            locationCaption.Margin = new Thickness(0, -5, 0, 0);
            locationCaption.VerticalTextAlignment = TextAlignment.Center;
            locationCaption.VerticalOptions = LayoutOptions.StartAndExpand;
            locationCaption.HeightRequest = 42;
            locationCaption.Text = AppResources.LocationColon;
            infoGrid.Children.Add(locationCaption);

            var locationLabel = CreateInfoLabel(2, 2);
            locationLabel.Margin = new Thickness(0, -5, 0, 0);
            locationLabel.VerticalTextAlignment = TextAlignment.Center;
            locationLabel.VerticalOptions = LayoutOptions.StartAndExpand;
            locationLabel.HeightRequest = 42;
            locationLabel.SetBinding(Label.TextProperty, new Binding("Location",
                converter: (IValueConverter)FindStaticResource("isNullConverter")));
            locationLabel.LineBreakMode = LineBreakMode.WordWrap;
            infoGrid.Children.Add(locationLabel);

            var updateTimeCaption = CreateInfoLabel(3, 1);
            updateTimeCaption.Text = AppResources.UpdateTimeColon;
            infoGrid.Children.Add(updateTimeCaption);

            var updateTimeLabel = CreateInfoLabel(3, 2);
            // LocationTime goes through the IsNullConverterEq resource, unlike the other values,
            // which use isNullConverter.
            updateTimeLabel.SetBinding(Label.TextProperty, new Binding("LocationTime",
                converter: (IValueConverter)FindStaticResource("IsNullConverterEq")));
            updateTimeLabel.LineBreakMode = LineBreakMode.TailTruncation;
            infoGrid.Children.Add(updateTimeLabel);

            // Spans all four rows of the last Auto column, so the arrow sits vertically centered
            // at the right edge of the info area.
            var infoArrow = new Image
            {
                Source = "global_rightarrow",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(infoArrow, 0);
            Grid.SetColumn(infoArrow, 3);
            Grid.SetRowSpan(infoArrow, 4);
            infoGrid.Children.Add(infoArrow);

            detailGrid.Children.Add(infoGrid);

            // Jump buttons
            var buttonGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowSpacing = 5,
                ColumnSpacing = 10,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0, 5, 0, 0)
            };
            Grid.SetRow(buttonGrid, 2);

            // Each button's visibility follows a permission flag on the item. The first three use
            // HasEBookViewRole and the service-manual button uses HasServiceManualViewRole.
            buttonGrid.Children.Add(CreateJumpButton(0, 0, "HasEBookViewRole", "ItemTrajectoryTapped",
                "equipment_trajectory", AppResources.DrivingTrajectory));
            buttonGrid.Children.Add(CreateJumpButton(0, 1, "HasEBookViewRole", "ItemFaultSingleTapped",
                "fault_single", AppResources.FaultList));
            buttonGrid.Children.Add(CreateJumpButton(1, 0, "HasEBookViewRole", "ItemEBookTapped",
                "equipment_ebook", AppResources.DigitalPhoto));
            buttonGrid.Children.Add(CreateJumpButton(1, 1, "HasServiceManualViewRole", "ItemServiceManualTapped",
                "equipment_servicemanual", AppResources.ServiceManual));

            detailGrid.Children.Add(buttonGrid);
            outerGrid.Children.Add(detailGrid);

            frame.Content = outerGrid;
            root.Children.Add(frame);
            return root;
        }

        /// <summary>
        /// Small font label placed at the given cell. Callers set its text or binding and any extra
        /// layout afterwards.
        /// </summary>
        private static Label CreateInfoLabel(int row, int column)
        {
            var label = new Label { FontSize = 12 };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            return label;
        }

        /// <summary>
        /// Makes a tappable pill: a rounded background spanning both columns, an icon in column 0
        /// and text in column 1. visibilityPath binds against the item's context, while commandPath
        /// resolves on the view model through CreateTapGesture.
        /// </summary>
        private static Grid CreateJumpButton(int row, int column, string visibilityPath, string commandPath, string imageSource, string text)
        {
            var button = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                ColumnSpacing = 0
            };
            Grid.SetRow(button, row);
            Grid.SetColumn(button, column);
            button.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath));
            // The recognizer sits on the whole grid, so taps on the background, the icon or the
            // text all fire the same command.
            button.GestureRecognizers.Add(CreateTapGesture(commandPath));

            var background = new BoxView
            {
                CornerRadius = new CornerRadius(4),
                HeightRequest = 30
            };
            Grid.SetColumn(background, 0);
            Grid.SetColumnSpan(background, 2);
            // The background and text colors are dynamic resources, so theme updates reach buttons
            // that already exist.
            background.SetDynamicResource(VisualElement.BackgroundColorProperty, "EquipmentJumpBackgroundColor");
            button.Children.Add(background);

            var icon = new Image
            {
                Source = imageSource,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 16,
                Margin = new Thickness(5, 0, 5, 0)
            };
            Grid.SetColumn(icon, 0);
            button.Children.Add(icon);

            var label = new Label
            {
                Text = text,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 0, 8, 0)
            };
            Grid.SetColumn(label, 1);
            label.SetDynamicResource(Label.TextColorProperty, "EquipmentJumpTextColor");
            button.Children.Add(label);

            return button;
        }

        /// <summary>
        /// The command is found by walking up to the nearest ancestor whose binding context is an
        /// IndexViewModel and reading commandPath there, since the item itself does not hold these
        /// commands. If no such ancestor exists, the command stays unset and taps do nothing.
        /// </summary>
        private static TapGestureRecognizer CreateTapGesture(string commandPath)
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath,
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(IndexViewModel))));
            // The "." path passes the element's own binding context, the equipment item, so one
            // view model command can tell which row was tapped.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            return tap;
        }

        /// <summary>
        /// Looks in the page's resources first and then the application's, so a page entry with the
        /// same key overrides the app-wide one. Returns null when neither has the key, which
        /// callers cast without checking.
        /// </summary>
        private object FindStaticResource(string key)
        {
            // The TryGetValue lookup avoids the exception a direct indexer would throw for a
            // missing key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
