/*
 * Builds the filter popup in code: a right-hand sheet with a serial-number entry, dealer and model
 * rows that run view-model commands, equipment-type tiles with tap handlers, and Cancel and
 * Confirm buttons. Bindings resolve against the page's BindingContext.
 */
using System;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using QuadaFen.Controls;
using QuadaFen.Converter;
using QuadaFen.Resources;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    public partial class FenceListFilterPage : PopupPage
    {
        EntryNoUnderline serialNumber;
        Frame serialNumberFrame;
        Label DealerLabel;
        Label EquipmentModelLabel;
        Frame EquipmentTypeAllFrame;
        Label EquipmentTypeAllLabel;
        Frame WheelLoaderFrame;
        Label WheelLoaderLabel;
        Frame TrackTypeTractorFrame;
        Label TrackTypeTractorLabel;
        Frame MotorGraderFrame;
        Label MotorGraderLabel;
        Frame SoilCompactorFrame;
        Label SoilCompactorLabel;
        Button Cancel;
        Button Commit;

        /// <summary>
        /// Each placeholder label shares its grid cell with a bound label, and its visibility
        /// follows that label's Text through the converter. Only the All tile is given the selected
        /// colours; the other tiles keep their style's look.
        /// </summary>
        private void InitializeComponent()
        {
            Style StaticStyle(string key) => (Style)Application.Current.Resources[key];

            var emptyStringToBoolConverter = new EmptyStringToBoolConverter();
            Resources = new ResourceDictionary();
            Resources.Add("emptyStringToBoolConverter", emptyStringToBoolConverter);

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
                PositionIn = MoveAnimationOptions.Right,
                PositionOut = MoveAnimationOptions.Right,
                ScaleIn = 1.2,
                ScaleOut = 0.8
            };

            var rootLayout = new StackLayout
            {
                Margin = new Thickness(96, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            rootLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "EquipmentFilterBackgroundColor");

            var scrollView = new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand };
            var filterLayout = new StackLayout { Padding = new Thickness(20, 40, 20, 20) };

            // Serial number
            var serialNumberTitle = new Label { Text = AppResources.EquipmentSerialNumber, FontSize = 14 };
            serialNumberTitle.SetDynamicResource(Label.TextColorProperty, "EquipmentFilterTitleColor");
            filterLayout.Children.Add(serialNumberTitle);

            var serialNumberGrid = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0),
                ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Star } }
            };
            serialNumber = new EntryNoUnderline
            {
                Placeholder = AppResources.PleaseInputSerialNumber,
                MaxLength = 1799,
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Keyboard = Keyboard.Text
            };
            serialNumber.SetBinding(Entry.TextProperty, new Binding("SerialNumber", BindingMode.TwoWay));
            serialNumber.SetDynamicResource(Entry.TextColorProperty, "EquipmentFilterUnSelectColor");
            serialNumberFrame = new Frame
            {
                Style = StaticStyle("EquipmentSNFilterFrameStyle"),
                Content = serialNumber
            };
            Grid.SetColumn(serialNumberFrame, 0);
            serialNumberGrid.Children.Add(serialNumberFrame);
            filterLayout.Children.Add(serialNumberGrid);

            // Dealer
            var dealerTitle = new Label { Text = AppResources.EquipmentFilterDealer, FontSize = 14 };
            dealerTitle.SetDynamicResource(Label.TextColorProperty, "EquipmentFilterTitleColor");
            filterLayout.Children.Add(dealerTitle);

            var dealerGrid = new Grid
            {
                Margin = new Thickness(15, 5, 0, 0),
                RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            var dealerTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            dealerTap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectDealerCommand");
            dealerGrid.GestureRecognizers.Add(dealerTap);

            DealerLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14
            };
            DealerLabel.SetBinding(Label.TextProperty, new Binding("DealerName", BindingMode.TwoWay));
            DealerLabel.SetDynamicResource(Label.TextColorProperty, "EquipmentFilterTitleColor");

            var dealerPlaceholder = new Label { Text = AppResources.ClickToEnter, FontSize = 14 };
            dealerPlaceholder.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Text", converter: emptyStringToBoolConverter, source: DealerLabel));
            dealerPlaceholder.SetDynamicResource(Label.TextColorProperty, "EquipmentFilterPlaceholderColor");
            Grid.SetRow(dealerPlaceholder, 0);
            Grid.SetColumn(dealerPlaceholder, 0);
            dealerGrid.Children.Add(dealerPlaceholder);

            Grid.SetRow(DealerLabel, 0);
            Grid.SetColumn(DealerLabel, 0);
            dealerGrid.Children.Add(DealerLabel);

            var dealerArrow = new Image
            {
                Source = "global_rightarrow",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(dealerArrow, 0);
            Grid.SetColumn(dealerArrow, 1);
            dealerGrid.Children.Add(dealerArrow);
            filterLayout.Children.Add(dealerGrid);

            // Equipment model
            var modelTitle = new Label
            {
                Text = AppResources.EquipmentModel,
                FontSize = 14,
                Margin = new Thickness(0, 20, 0, 0)
            };
            modelTitle.SetDynamicResource(Label.TextColorProperty, "EquipmentFilterTitleColor");
            filterLayout.Children.Add(modelTitle);

            var modelGrid = new Grid
            {
                Margin = new Thickness(15, 5, 0, 0),
                RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            var modelTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            modelTap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectEquipmentModelCommand");
            modelGrid.GestureRecognizers.Add(modelTap);

            EquipmentModelLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14
            };
            EquipmentModelLabel.SetBinding(Label.TextProperty, new Binding("MachineModelName", BindingMode.TwoWay));
            EquipmentModelLabel.SetDynamicResource(Label.TextColorProperty, "EquipmentFilterTitleColor");

            var modelPlaceholder = new Label { Text = AppResources.ClickToEnter, FontSize = 14 };
            modelPlaceholder.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Text", converter: emptyStringToBoolConverter, source: EquipmentModelLabel));
            modelPlaceholder.SetDynamicResource(Label.TextColorProperty, "EquipmentFilterPlaceholderColor");
            Grid.SetRow(modelPlaceholder, 0);
            Grid.SetColumn(modelPlaceholder, 0);
            modelGrid.Children.Add(modelPlaceholder);

            Grid.SetRow(EquipmentModelLabel, 0);
            Grid.SetColumn(EquipmentModelLabel, 0);
            modelGrid.Children.Add(EquipmentModelLabel);

            var modelArrow = new Image
            {
                Source = "global_rightarrow",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(modelArrow, 0);
            Grid.SetColumn(modelArrow, 1);
            modelGrid.Children.Add(modelArrow);
            filterLayout.Children.Add(modelGrid);

            // Equipment type
            var typeTitle = new Label
            {
                Text = AppResources.EquipmentType,
                FontSize = 14,
                Margin = new Thickness(0, 20, 0, 0)
            };
            typeTitle.SetDynamicResource(Label.TextColorProperty, "EquipmentFilterTitleColor");
            filterLayout.Children.Add(typeTitle);

            var typeGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            Label CreateTypeLabel(string text) => new Label
            {
                Text = text,
                Style = StaticStyle("EquipmentFilterLabelStyle")
            };

            Frame CreateTypeFrame(Label label, EventHandler tapped, int row, int column)
            {
                var frame = new Frame { Style = StaticStyle("EquipmentFilterEquipmentTypeFrameStyle") };
                Grid.SetRow(frame, row);
                Grid.SetColumn(frame, column);
                var tap = new TapGestureRecognizer();
                tap.Tapped += tapped;
                frame.GestureRecognizers.Add(tap);
                frame.Content = label;
                return frame;
            }

            EquipmentTypeAllLabel = CreateTypeLabel(AppResources.All);
            EquipmentTypeAllLabel.SetDynamicResource(Label.TextColorProperty, "EquipmentFilterSelectColor");
            EquipmentTypeAllFrame = CreateTypeFrame(EquipmentTypeAllLabel, EquipmentTypeAll_Tapped, 0, 0);
            EquipmentTypeAllFrame.SetDynamicResource(Frame.BorderColorProperty, "EquipmentFilterSelectColor");
            EquipmentTypeAllFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "EquipmentFilterSelectBgColor");
            typeGrid.Children.Add(EquipmentTypeAllFrame);

            WheelLoaderLabel = CreateTypeLabel(AppResources.WheelLoader);
            WheelLoaderFrame = CreateTypeFrame(WheelLoaderLabel, WheelLoader_Tapped, 0, 1);
            typeGrid.Children.Add(WheelLoaderFrame);

            TrackTypeTractorLabel = CreateTypeLabel(AppResources.TrackTypeTractor);
            TrackTypeTractorFrame = CreateTypeFrame(TrackTypeTractorLabel, TrackTypeTractor_Tapped, 1, 0);
            typeGrid.Children.Add(TrackTypeTractorFrame);

            MotorGraderLabel = CreateTypeLabel(AppResources.MotorGrader);
            MotorGraderFrame = CreateTypeFrame(MotorGraderLabel, MotorGrader_Tapped, 1, 1);
            typeGrid.Children.Add(MotorGraderFrame);

            SoilCompactorLabel = CreateTypeLabel(AppResources.SoilCompactor);
            SoilCompactorFrame = CreateTypeFrame(SoilCompactorLabel, SoilCompactor_Tapped, 2, 0);
            typeGrid.Children.Add(SoilCompactorFrame);

            filterLayout.Children.Add(typeGrid);
            scrollView.Content = filterLayout;
            rootLayout.Children.Add(scrollView);

            // Buttons
            var buttonGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(20, 0, 20, 20)
            };

            Cancel = new Button
            {
                Text = AppResources.Cancel,
                BackgroundColor = Color.Transparent,
                BorderWidth = 2
            };
            Grid.SetColumn(Cancel, 0);
            Cancel.SetDynamicResource(Button.BorderColorProperty, "ButtonColor");
            Cancel.SetDynamicResource(Button.TextColorProperty, "ButtonColor");
            Cancel.Clicked += Cancel_Clicked;
            buttonGrid.Children.Add(Cancel);

            Commit = new Button { Text = AppResources.Confirm };
            Grid.SetColumn(Commit, 1);
            Commit.SetDynamicResource(VisualElement.BackgroundColorProperty, "ButtonColor");
            Commit.SetDynamicResource(Button.TextColorProperty, "WhiteTextColor");
            Commit.Clicked += Commit_Clicked;
            buttonGrid.Children.Add(Commit);

            rootLayout.Children.Add(buttonGrid);
            Content = rootLayout;
        }
    }
}
