/*
 * Builds, in code, the cell shown for each entry of an equipment list. The cell is a framed card
 * with a tappable headline (model, serial number, new and fault markers) above a details section
 * that is visible only while the bound item's IsUnfold is true. The details hold a type image, a
 * status badge, caption/value rows and a grid of shortcut buttons. LoadDataTemplate assembles the
 * tree and looks up styles and converters through FindStaticResource, which checks the
 * parentValues elements before the application resources. Each tap recognizer sends its command to
 * the nearest ancestor whose binding context is an EquipmentListViewModel, passing the tapped item
 * as the parameter.
 */
using System.Collections.Generic;
using QuadaFen.Resources;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuadaFen.Views
{
    public partial class EquipmentListPage : ContentPage
    {
        private sealed partial class EquipmentItemTemplate
        {
            /// <summary>
            /// Elements that FindStaticResource searches in array order before falling back to
            /// application resources. Entries that are not VisualElements are skipped, and a null
            /// array means only application resources are searched, so page-level keys must be
            /// reachable through this array before LoadDataTemplate runs.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Each call builds a new, independent view tree and returns it wrapped in a ViewCell.
            /// Plain bindings such as Model, SerialNumber, Status or IsUnfold resolve against the
            /// cell's BindingContext, which is the list item. If any resource key is missing,
            /// FindStaticResource throws partway through the build and no cell is returned.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var outerLayout = new StackLayout
                {
                    Style = (Style)FindStaticResource("StackLayoutListItemOuter")
                };

                var frame = new Frame
                {
                    Style = (Style)FindStaticResource("FrameListItemOuter"),
                    Padding = new Thickness(0)
                };

                // The headline goes in row 0 and the details in row 1. Zero spacing keeps the
                // headline background and the details flush with each other inside the frame.
                var contentGrid = new Grid
                {
                    RowDefinitions = CreateRows(GridLength.Auto, GridLength.Auto, GridLength.Auto),
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };

                // Headline: model, serial number and markers
                var headlineGrid = new Grid
                {
                    ColumnDefinitions = CreateColumns(GridLength.Auto, GridLength.Auto, GridLength.Star, GridLength.Auto)
                };
                Grid.SetRow(headlineGrid, 0);
                // A tap anywhere on the headline runs the view model's HeadlineTapped command with
                // this item as its parameter.
                headlineGrid.GestureRecognizers.Add(CreateTapGesture("HeadlineTapped"));

                // It is added first and spans all four columns, so it draws behind the title,
                // markers and arrow as one coloured strip.
                var headlineBackground = new BoxView();
                Grid.SetColumn(headlineBackground, 0);
                Grid.SetColumnSpan(headlineBackground, 4);
                // SetDynamicResource tracks later changes to EquipmentBoxViewColor, whereas values
                // from FindStaticResource are read once when the cell is built.
                headlineBackground.SetDynamicResource(VisualElement.BackgroundColorProperty, "EquipmentBoxViewColor");
                headlineGrid.Children.Add(headlineBackground);

                var titleLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetColumn(titleLayout, 0);

                var modelLabel = new Label
                {
                    Padding = new Thickness(10, 10, 0, 10),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 17
                };
                // The format appends a separator, so Model "X1" shows "X1 /" and the serial number
                // label beside it completes the title as "X1 / 123".
                modelLabel.SetBinding(Label.TextProperty, new Binding("Model", stringFormat: "{0} /"));
                titleLayout.Children.Add(modelLabel);

                var serialNumberLabel = new Label
                {
                    Padding = new Thickness(0, 10, 0, 10),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 17
                };
                serialNumberLabel.SetBinding(Label.TextProperty, new Binding("SerialNumber"));
                titleLayout.Children.Add(serialNumberLabel);

                headlineGrid.Children.Add(titleLayout);

                var newImage = new Image
                {
                    Source = "equipment_new",
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetColumn(newImage, 1);
                // The marker's visibility follows the item's New value directly, with no converter
                // in between.
                newImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("New"));
                headlineGrid.Children.Add(newImage);

                var faultImage = new Image
                {
                    Source = "fault_alert",
                    Margin = new Thickness(0, 5, 0, 0),
                    WidthRequest = 24,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(faultImage, 2);
                faultImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFault"));
                headlineGrid.Children.Add(faultImage);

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

                contentGrid.Children.Add(headlineGrid);

                // Details, shown when the entry is unfolded
                var detailsGrid = new Grid
                {
                    RowDefinitions = CreateRows(GridLength.Auto, GridLength.Auto),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(0, 0, 10, 10)
                };
                Grid.SetRow(detailsGrid, 1);
                // The whole details section, including the shortcut buttons, collapses whenever
                // IsUnfold is false.
                detailsGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnfold"));

                // Column 0 holds the type image and status badge, column 1 the captions, column 2
                // the values and column 3 the arrow. The two star columns share whatever width the
                // auto columns leave in a 0.9 to 1.5 ratio, so 240 units left over become 90 and
                // 150.
                var infoGrid = new Grid
                {
                    RowDefinitions = CreateRows(GridLength.Auto, GridLength.Star, GridLength.Auto, GridLength.Star),
                    ColumnDefinitions = CreateColumns(
                        new GridLength(0.9, GridUnitType.Star),
                        GridLength.Auto,
                        new GridLength(1.5, GridUnitType.Star),
                        GridLength.Auto)
                };
                Grid.SetRow(infoGrid, 0);
                // This recognizer covers only the info area. Shortcut buttons carry their own
                // recognizers and the headline carries HeadlineTapped.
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
                // Spanning all four rows centres the image over the whole info block. The status
                // grid placed in row 3 of the same column overlaps its lower part.
                Grid.SetRowSpan(typeImage, 4);
                typeImage.SetBinding(Image.SourceProperty, new Binding("EquipmentType",
                    converter: (IValueConverter)FindStaticResource("machineTypeImagePathConverter")));
                infoGrid.Children.Add(typeImage);

                var statusGrid = new Grid();
                Grid.SetRow(statusGrid, 3);
                Grid.SetColumn(statusGrid, 0);

                // The box and the label sit in the same single cell with equal 60 by 20 sizes,
                // both centred horizontally. The box is added first and draws behind, so the
                // status text appears on a coloured badge.
                var statusBox = new BoxView
                {
                    HeightRequest = 20,
                    WidthRequest = 60,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetColumn(statusBox, 0);
                Grid.SetRow(statusBox, 0);
                // The badge colour comes from the Status value run through the
                // StatusBoxViewListConverter resource.
                statusBox.SetBinding(BoxView.ColorProperty, new Binding("Status",
                    converter: (IValueConverter)FindStaticResource("StatusBoxViewListConverter")));
                statusGrid.Children.Add(statusBox);

                var statusLabel = new Label
                {
                    FontSize = 12,
                    Margin = new Thickness(0, 2, 0, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    HeightRequest = 20,
                    WidthRequest = 60,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(statusLabel, 0);
                Grid.SetRow(statusLabel, 0);
                statusLabel.SetBinding(Label.TextProperty, new Binding("Status"));
                // Status feeds two bindings on this label: unchanged for the text, and through
                // StatusLabelConverter for the text colour.
                statusLabel.SetBinding(Label.TextColorProperty, new Binding("Status",
                    converter: (IValueConverter)FindStaticResource("StatusLabelConverter")));
                statusGrid.Children.Add(statusLabel);

                infoGrid.Children.Add(statusGrid);

                // Captions go in column 1 and their values in column 2 of the same row.
                // CreateInfoLabel fixes only the font size and the grid position.
                var nameNoteCaption = CreateInfoLabel(0, 1);
                nameNoteCaption.Text = AppResources.NameNoteColon;
                infoGrid.Children.Add(nameNoteCaption);

                var nameNoteLabel = CreateInfoLabel(0, 2);
                nameNoteLabel.SetBinding(Label.TextProperty, new Binding("NameNote",
                    converter: (IValueConverter)FindStaticResource("isNullConverter")));
                // A long name note is cut off at the end, so the row keeps a single line.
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
                // The location caption and value get the same negative top margin, fixed 42 height
                // and centred text, so they stay aligned while the value wraps over several lines.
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
                // Location is the only value that wraps instead of truncating, which is why this
                // row reserves extra height.
                locationLabel.LineBreakMode = LineBreakMode.WordWrap;
                infoGrid.Children.Add(locationLabel);

                var updateTimeCaption = CreateInfoLabel(3, 1);
                updateTimeCaption.Text = AppResources.UpdateTimeColon;
                infoGrid.Children.Add(updateTimeCaption);

                var updateTimeLabel = CreateInfoLabel(3, 2);
                // LocationTime goes through the IsNullConverterEq resource instead of
                // isNullConverter, which the other value rows use.
                updateTimeLabel.SetBinding(Label.TextProperty, new Binding("LocationTime",
                    converter: (IValueConverter)FindStaticResource("IsNullConverterEq")));
                updateTimeLabel.LineBreakMode = LineBreakMode.TailTruncation;
                infoGrid.Children.Add(updateTimeLabel);

                var infoArrow = new Image
                {
                    Source = "global_rightarrow",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(infoArrow, 0);
                Grid.SetColumn(infoArrow, 3);
                // The arrow spans all four rows and expands to the end, so it sits vertically
                // centred at the right edge of the info block.
                Grid.SetRowSpan(infoArrow, 4);
                infoGrid.Children.Add(infoArrow);

                detailsGrid.Children.Add(infoGrid);

                // Shortcut buttons
                var jumpGrid = new Grid
                {
                    RowDefinitions = CreateRows(GridLength.Auto),
                    ColumnDefinitions = CreateColumns(GridLength.Auto, GridLength.Auto),
                    RowSpacing = 5,
                    ColumnSpacing = 10,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Padding = new Thickness(0, 5, 0, 0)
                };
                Grid.SetRow(jumpGrid, 2);

                // The row and column arguments place the four buttons two by two. The first three
                // share the HasEBookViewRole flag, so they appear or hide together, and the
                // service manual button follows HasServiceManualViewRole on its own.
                jumpGrid.Children.Add(CreateJumpButton(0, 0, "HasEBookViewRole", "ItemTrajectoryTapped",
                    "equipment_trajectory", AppResources.DrivingTrajectory));
                jumpGrid.Children.Add(CreateJumpButton(0, 1, "HasEBookViewRole", "ItemFaultSingleTapped",
                    "fault_single", AppResources.FaultList));
                jumpGrid.Children.Add(CreateJumpButton(1, 0, "HasEBookViewRole", "ItemEBookTapped",
                    "equipment_ebook", AppResources.DigitalPhoto));
                jumpGrid.Children.Add(CreateJumpButton(1, 1, "HasServiceManualViewRole", "ItemServiceManualTapped",
                    "equipment_servicemanual", AppResources.ServiceManual));

                detailsGrid.Children.Add(jumpGrid);

                contentGrid.Children.Add(detailsGrid);

                frame.Content = contentGrid;
                outerLayout.Children.Add(frame);
                cell.View = outerLayout;

                // Each cell gets its own name scope, so every cell can register "HeadlineGrid"
                // without clashing with the same name in other cells.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                ((INameScope)nameScope).RegisterName("HeadlineGrid", headlineGrid);
                // StyleId is only filled in when nothing set it before, and then it takes the same
                // name as the registration.
                if (headlineGrid.StyleId == null)
                {
                    headlineGrid.StyleId = "HeadlineGrid";
                }

                return cell;
            }

            /// <summary>
            /// The first match wins: parentValues are checked in order, then Application.Current.
            /// An unknown key throws KeyNotFoundException. Callers cast the returned object, so a
            /// value of the wrong type fails at the cast instead of here.
            /// </summary>
            private object FindStaticResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null
                            && element.Resources.TryGetValue(key, out var value))
                        {
                            return value;
                        }
                    }
                }

                if (Application.Current?.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                {
                    return applicationValue;
                }

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Only the font size and the grid position are set here. Callers add text or bindings,
            /// margins and line-break modes per row.
            /// </summary>
            private static Label CreateInfoLabel(int row, int column)
            {
                var label = new Label { FontSize = 12 };
                Grid.SetRow(label, row);
                Grid.SetColumn(label, column);
                return label;
            }

            /// <summary>
            /// Produces a two-column grid that acts as a button: a rounded background spanning both
            /// columns, an icon in column 0 and the text in column 1. visibilityPath is bound
            /// against the item, and commandPath names a command on the ancestor view model.
            /// </summary>
            private static Grid CreateJumpButton(int row, int column, string visibilityPath, string commandPath, string icon, string text)
            {
                var button = new Grid
                {
                    ColumnDefinitions = CreateColumns(GridLength.Auto, GridLength.Auto),
                    ColumnSpacing = 0
                };
                Grid.SetRow(button, row);
                Grid.SetColumn(button, column);
                button.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath));
                button.GestureRecognizers.Add(CreateTapGesture(commandPath));

                var background = new BoxView
                {
                    CornerRadius = new CornerRadius(4),
                    HeightRequest = 30
                };
                Grid.SetColumn(background, 0);
                Grid.SetColumnSpan(background, 2);
                // The background and text colours use dynamic resources, so theme changes reach
                // already-built buttons.
                background.SetDynamicResource(VisualElement.BackgroundColorProperty, "EquipmentJumpBackgroundColor");
                button.Children.Add(background);

                var iconImage = new Image
                {
                    Source = icon,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 16,
                    Margin = new Thickness(5, 0, 5, 0)
                };
                Grid.SetColumn(iconImage, 0);
                button.Children.Add(iconImage);

                // The right padding keeps the text clear of the rounded background's edge, and the
                // icon's margins do the same on the left.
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
            /// FindAncestorBindingContext walks up the visual tree to the first element whose
            /// BindingContext is an EquipmentListViewModel and binds Command to its property named
            /// by commandPath. A command name missing on that model leaves Command unset and the
            /// tap does nothing.
            /// </summary>
            private static TapGestureRecognizer CreateTapGesture(string commandPath)
            {
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath,
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EquipmentListViewModel))));
                // The path "." binds the parameter to the element's own binding context, the list
                // item, so the command knows which equipment was tapped.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                return tap;
            }

            /// <summary>
            /// Rows come out in argument order, so the first length is row 0. For example, (Auto,
            /// Star) gives a sized-to-content row 0 and a filling row 1.
            /// </summary>
            private static RowDefinitionCollection CreateRows(params GridLength[] heights)
            {
                var rows = new RowDefinitionCollection();
                foreach (var height in heights)
                {
                    rows.Add(new RowDefinition { Height = height });
                }
                return rows;
            }

            /// <summary>
            /// Works the same way as CreateRows, but for columns: the first width is column 0.
            /// </summary>
            private static ColumnDefinitionCollection CreateColumns(params GridLength[] widths)
            {
                var columns = new ColumnDefinitionCollection();
                foreach (var width in widths)
                {
                    columns.Add(new ColumnDefinition { Width = width });
                }
                return columns;
            }
        }
    }
}
