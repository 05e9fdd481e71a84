/*
 * Builds, in code, a ViewCell that shows one fault. The cell has a tappable headline with the
 * serial number and a severity badge coloured by converters. Below it is a detail grid of report
 * time, location, fault code and description, shown only while the bound item's IsUnfold is true.
 * Field bindings resolve against the cell's own binding context, while the two tap commands search
 * ancestor binding contexts for view models of given types. Styles and converters come from
 * LookupResource, so a key found in neither dictionary leaves that style or converter unset rather
 * than throwing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using QuadaFen.Consts;
using QuadaFen.Resources;
using QuadaFen.ViewModels;

namespace QuadaFen.Views {
    public partial class SingleFaultListPage : ContentPage {
        /// <summary>
        /// Each call builds a fresh, independent element tree, so it can be invoked once per
        /// displayed cell without the cells sharing any views.
        /// </summary>
        private ViewCell CreateFaultItemCell() {
            var cell = new ViewCell();
            // Giving every cell its own name scope lets each one register "HeadlineGrid"
            // separately; registering the same name twice in one shared scope would clash.
            var nameScope = new NameScope();
            NameScope.SetNameScope(cell, nameScope);

            var outerStack = new StackLayout {
                Style = LookupResource("StackLayoutListItemOuter") as Style
            };

            var outerFrame = new Frame {
                Style = LookupResource("FrameListItemOuter") as Style,
                Padding = new Thickness(0)
            };

            // Auto row heights let the main grid shrink when the detail block is hidden, so the
            // cell's height follows the folded or unfolded state.
            var mainGrid = new Grid {
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,Auto,Auto"),
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            // Headline: serial number, severity badge and arrow
            var headlineGrid = new Grid {
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,*,*,Auto"),
                StyleId = "HeadlineGrid"
            };
            ((INameScope)nameScope).RegisterName("HeadlineGrid", headlineGrid);
            Grid.SetRow(headlineGrid, 0);

            var headlineTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The command is found on the nearest ancestor binding context of type
            // FaultSingleListViewModel. The "." parameter hands the item itself to the command, so
            // the view model knows which row was tapped.
            headlineTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("HeadlineTapped",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(FaultSingleListViewModel))));
            headlineTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            headlineGrid.GestureRecognizers.Add(headlineTap);

            // Added first and spanning all four columns, the box sits behind the headline's other
            // children and paints its background. As a dynamic resource, the colour follows later
            // changes to "EquipmentBoxViewColor".
            var headlineBox = new BoxView();
            Grid.SetColumn(headlineBox, 0);
            Grid.SetColumnSpan(headlineBox, 4);
            headlineBox.SetDynamicResource(VisualElement.BackgroundColorProperty, "EquipmentBoxViewColor");
            headlineGrid.Children.Add(headlineBox);

            var serialStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(serialStack, 0);
            var serialLabel = new Label {
                Padding = new Thickness(10, 10, 0, 10),
                FontAttributes = FontAttributes.Bold,
                FontSize = 17
            };
            serialLabel.SetBinding(Label.TextProperty, new Binding("SerialNumber"));
            serialStack.Children.Add(serialLabel);
            headlineGrid.Children.Add(serialStack);

            var gradeFrame = new Frame { Margin = new Thickness(0, 0, 5, 0) };
            Grid.SetColumn(gradeFrame, 2);
            // Both badge converters receive the raw FaultGrade. The strings "0" and "1" are passed
            // through unchanged as converter parameters.
            gradeFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FaultGrade",
                converter: LookupResource("faultGradeColorConverter") as IValueConverter,
                converterParameter: "0"));
            // The style is assigned after the bindings, but values set on the element itself take
            // precedence over style setters, so the bound background colour is kept.
            gradeFrame.Style = LookupResource("FrameListItemTitleStatus") as Style;

            var gradeLabel = new Label();
            gradeLabel.SetBinding(Label.TextProperty, new Binding("FaultGrade",
                converter: LookupResource("isNullConverter") as IValueConverter));
            gradeLabel.SetBinding(Label.TextColorProperty, new Binding("FaultGrade",
                converter: LookupResource("faultGradeTextConverter") as IValueConverter,
                converterParameter: "1"));
            gradeLabel.Style = LookupResource("LabelListItemTitleStatus") as Style;
            gradeFrame.Content = gradeLabel;
            headlineGrid.Children.Add(gradeFrame);

            // The arrow starts hidden, and nothing in this method binds or changes its visibility.
            var arrowImage = new Image {
                Source = "global_rightarrow",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0),
                IsVisible = false
            };
            Grid.SetColumn(arrowImage, 3);
            headlineGrid.Children.Add(arrowImage);

            mainGrid.Children.Add(headlineGrid);

            // Details, shown while the row is unfolded
            var detailOuterGrid = new Grid {
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,Auto"),
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0, 0, 10, 10)
            };
            Grid.SetRow(detailOuterGrid, 1);
            // While IsUnfold is false the whole detail block is invisible and takes no space in
            // the Auto row.
            detailOuterGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnfold"));

            var detailGrid = new Grid {
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,Auto,Auto,Auto"),
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("1*,3*")
            };
            Grid.SetRow(detailGrid, 0);

            var detailTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            detailTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ItemTapped",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(FaultListViewModel))));
            detailTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            detailGrid.GestureRecognizers.Add(detailTap);

            var reportTimeCaption = new Label { FontSize = 12, Text = AppResources.ReportTimeColon };
            Grid.SetRow(reportTimeCaption, 0);
            Grid.SetColumn(reportTimeCaption, 0);
            detailGrid.Children.Add(reportTimeCaption);

            var reportTimeLabel = new Label { FontSize = 12 };
            Grid.SetRow(reportTimeLabel, 0);
            Grid.SetColumn(reportTimeLabel, 1);
            reportTimeLabel.SetBinding(Label.TextProperty, new Binding("ReportTime",
                converter: LookupResource("DateTimeLongConverter") as IValueConverter));
            detailGrid.Children.Add(reportTimeLabel);

            // The caption and the value in this row share the same fixed 42-unit height and -5 top
            // margin, so they stay aligned with each other.
            var reportLocationCaption = new Label {
                FontSize = 12,
                Margin = new Thickness(0, -5, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 42,
                Text = AppResources.ReportLocationColon
            };
            Grid.SetRow(reportLocationCaption, 1);
            Grid.SetColumn(reportLocationCaption, 0);
            detailGrid.Children.Add(reportLocationCaption);

            var reportLocationLabel = new Label {
                FontSize = 12,
                Margin = new Thickness(0, -5, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 42
            };
            Grid.SetRow(reportLocationLabel, 1);
            Grid.SetColumn(reportLocationLabel, 1);
            reportLocationLabel.SetBinding(Label.TextProperty, new Binding("ReportLocation",
                converter: LookupResource("isNullConverter") as IValueConverter));
            // Tail truncation cuts long locations with an ellipsis instead of letting them grow
            // past the fixed row height.
            reportLocationLabel.LineBreakMode = LineBreakMode.TailTruncation;
            detailGrid.Children.Add(reportLocationLabel);

            var faultCodeCaption = new Label {
                FontSize = 12,
                Text = AppResources.FaultCodeColon,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(faultCodeCaption, 2);
            Grid.SetColumn(faultCodeCaption, 0);
            detailGrid.Children.Add(faultCodeCaption);

            var faultCodeLabel = new Label { FontSize = 12 };
            Grid.SetRow(faultCodeLabel, 2);
            Grid.SetColumn(faultCodeLabel, 1);
            faultCodeLabel.SetBinding(Label.TextProperty, new Binding("FaultCode",
                converter: LookupResource("isNullConverter") as IValueConverter));
            detailGrid.Children.Add(faultCodeLabel);

            var faultDescriptionCaption = new Label { FontSize = 12, Text = AppResources.FaultDescriptionColon };
            Grid.SetRow(faultDescriptionCaption, 3);
            Grid.SetColumn(faultDescriptionCaption, 0);
            detailGrid.Children.Add(faultDescriptionCaption);

            var faultDescriptionLabel = new Label { FontSize = 12 };
            Grid.SetRow(faultDescriptionLabel, 3);
            Grid.SetColumn(faultDescriptionLabel, 1);
            faultDescriptionLabel.SetBinding(Label.TextProperty, new Binding("FaultDescription",
                converter: LookupResource("IsNullConverterEq") as IValueConverter));
            detailGrid.Children.Add(faultDescriptionLabel);

            detailOuterGrid.Children.Add(detailGrid);
            mainGrid.Children.Add(detailOuterGrid);

            // Nesting is outer stack, then frame, then main grid. The cell's View is assigned only
            // after the whole tree is complete.
            outerFrame.Content = mainGrid;
            outerStack.Children.Add(outerFrame);
            cell.View = outerStack;
            return cell;
        }

        /// <summary>
        /// The page's own dictionary is checked first, so a key defined there wins over the
        /// application-wide one of the same name. A key absent from both returns null, and callers
        /// cast with "as", so an entry of the wrong type also ends up as null.
        /// </summary>
        private object LookupResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
