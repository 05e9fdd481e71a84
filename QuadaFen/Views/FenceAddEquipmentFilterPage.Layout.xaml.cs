/*
 * Builds the equipment filter popup in code. The include and exclude frames highlight when the
 * bound "Contains" value is "Y" or "N". Model selection runs the bound
 * SelectEquipmentModelCommand, and each equipment-type frame and button is wired to its handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using QuadaFen.Controls;
using QuadaFen.Converter;
using QuadaFen.Resources;

namespace QuadaFen.Views
{
    public partial class FenceAddEquipmentFilterPage : PopupPage
    {
        Frame IncludeFrame;
        Label IncludeTab;
        Frame ExcludeFrame;
        Label ExcludeTab;
        EntryNoUnderline serialNumber;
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
        /// FindByName on Content resolves through the page's name scope, so the field lookups must
        /// come after the Register calls and after Content = root.
        /// </summary>
        private void InitializeComponent()
        {
            this.Resources = new ResourceDictionary()
            {
                {"emptyStringToBoolConverter", new EmptyStringToBoolConverter() }
            };

            HasSystemPadding = false; //IOS iPhone X 底部帽體高度
            Padding = new Thickness(0, 0, 0, 0); //IOS iPhone X 底部帽體高度
            CloseWhenBackgroundIsClicked = true;

            Resources = new ResourceDictionary
            {
                {"emptyStringToBoolConverter", new EmptyStringToBoolConverter()}
            };

            Animation = new ScaleAnimation
            {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center,
                ScaleIn = 1.2,
                ScaleOut = 0.8,
                DurationIn = 400,
                DurationOut = 300,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinIn,
                HasBackgroundAnimation = true
            };

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);

            void Register(string name, Element element)
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                    element.StyleId = name;
            }

            Style StaticStyle(string key) => (Style)Application.Current.Resources[key];

            var emptyStringToBoolConverter = (IValueConverter)Resources["emptyStringToBoolConverter"];

            // Serial number title
            var serialNumberTitle = new Label
            {
                Text = AppResources.EquipmentSerialNumber,
                FontSize = 14,
            };
            serialNumberTitle.SetDynamicResource(Label.TextColorProperty, "EquipmentFilterTitleColor");

            // Include / exclude
            var includeTab = new Label
            {
                Style = StaticStyle("EquipmentFilterLabelStyle"),
                Text = AppResources.Include,
                Triggers =
                {
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding("Contains", BindingMode.TwoWay),
                        Value = "Y",
                        Setters = {
                            new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("EquipmentFilterSelectColor") },
                        }
                    },
                },
            };
            var includeTap = new TapGestureRecognizer();
            includeTap.Tapped += Include_Tapped;
            var includeFrame = new Frame
            {
                Style = StaticStyle("EquipmentFilterEquipmentTypeFrameStyle"),
                Triggers =
                {
                    new DataTrigger(typeof(Frame))
                    {
                        Binding = new Binding("Contains", BindingMode.TwoWay),
                        Value = "Y",
                        Setters = {
                            new Setter { Property = Frame.BorderColorProperty, Value = new DynamicResource("EquipmentFilterSelectColor") },
                            new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("EquipmentFilterSelectBgColor") }
                        }
                    },
                },
                GestureRecognizers = { includeTap },
                Content = includeTab,
            };

            var excludeTab = new Label
            {
                Style = StaticStyle("EquipmentFilterLabelStyle"),
                Text = AppResources.Exclude,
                Triggers =
                {
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding("Contains", BindingMode.TwoWay),
                        Value = "N",
                        Setters = {
                            new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("EquipmentFilterSelectColor") },
                        }
                    },
                },
            };
            var excludeTap = new TapGestureRecognizer();
            excludeTap.Tapped += Exclude_Tapped;
            var excludeFrame = new Frame
            {
                Style = StaticStyle("EquipmentFilterEquipmentTypeFrameStyle"),
                Triggers =
                {
                    new DataTrigger(typeof(Frame))
                    {
                        Binding = new Binding("Contains", BindingMode.TwoWay),
                        Value = "N",
                        Setters = {
                            new Setter { Property = Frame.BorderColorProperty, Value = new DynamicResource("EquipmentFilterSelectColor") },
                            new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("EquipmentFilterSelectBgColor") }
                        }
                    },
                },
                GestureRecognizers = { excludeTap },
                Content = excludeTab,
            };

            var includeGrid = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
            };
            includeGrid.Children.Add(includeFrame, 0, 0);
            includeGrid.Children.Add(excludeFrame, 1, 0);

            // Serial number entry
            var serialNumberEntry = new EntryNoUnderline
            {
                Placeholder = AppResources.SerialNumberFilterPlaceholder,
                MaxLength = 1799,
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Keyboard = Keyboard.Text,
            };
            serialNumberEntry.SetBinding(Entry.TextProperty, new Binding("SerialNumber", BindingMode.TwoWay));
            serialNumberEntry.SetDynamicResource(Entry.TextColorProperty, "EquipmentFilterUnSelectColor");

            var serialNumberFrame = new Frame
            {
                Style = StaticStyle("EquipmentSNFilterFrameStyle"),
                Content = serialNumberEntry,
            };

            var serialNumberGrid = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0),
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
            };
            serialNumberGrid.Children.Add(serialNumberFrame, 0, 0);

            // Machine model
            var machineModelTitle = new Label
            {
                Text = AppResources.EquipmentFilterMachineModel,
                FontSize = 14,
                Margin = new Thickness(0, 20, 0, 0),
            };
            machineModelTitle.SetDynamicResource(Label.TextColorProperty, "EquipmentFilterTitleColor");

            var equipmentModelLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
            };
            equipmentModelLabel.SetBinding(Label.TextProperty, new Binding("MachineModelName", BindingMode.TwoWay));
            equipmentModelLabel.SetDynamicResource(Label.TextColorProperty, "EquipmentFilterTitleColor");

            var clickToEnterLabel = new Label
            {
                Text = AppResources.ClickToEnter,
                FontSize = 14,
            };
            clickToEnterLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Text", converter: emptyStringToBoolConverter, source: equipmentModelLabel));
            clickToEnterLabel.SetDynamicResource(Label.TextColorProperty, "EquipmentFilterPlaceholderColor");

            var selectModelTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            selectModelTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectEquipmentModelCommand"));

            var machineModelGrid = new Grid
            {
                Margin = new Thickness(15, 5, 0, 0),
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                },
                GestureRecognizers = { selectModelTap },
            };
            machineModelGrid.Children.Add(clickToEnterLabel, 0, 0);
            machineModelGrid.Children.Add(equipmentModelLabel, 0, 0);
            machineModelGrid.Children.Add(new Image
            {
                Source = ImageSource.FromFile("global_rightarrow"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            }, 1, 0);

            // Equipment type
            var equipmentTypeTitle = new Label
            {
                Text = AppResources.EquipmentType,
                FontSize = 14,
                Margin = new Thickness(0, 20, 0, 0),
            };
            equipmentTypeTitle.SetDynamicResource(Label.TextColorProperty, "EquipmentFilterTitleColor");

            var equipmentTypeAllLabel = new Label
            {
                Style = StaticStyle("EquipmentFilterLabelStyle"),
                Text = AppResources.All,
            };
            equipmentTypeAllLabel.SetDynamicResource(Label.TextColorProperty, "EquipmentFilterSelectColor");
            var equipmentTypeAllTap = new TapGestureRecognizer();
            equipmentTypeAllTap.Tapped += EquipmentTypeAll_Tapped;
            var equipmentTypeAllFrame = new Frame
            {
                Style = StaticStyle("EquipmentFilterEquipmentTypeFrameStyle"),
                GestureRecognizers = { equipmentTypeAllTap },
                Content = equipmentTypeAllLabel,
            };
            equipmentTypeAllFrame.SetDynamicResource(Frame.BorderColorProperty, "EquipmentFilterSelectColor");
            equipmentTypeAllFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "EquipmentFilterSelectBgColor");

            var wheelLoaderLabel = new Label
            {
                Style = StaticStyle("EquipmentFilterLabelStyle"),
                Text = AppResources.WheelLoader
            };
            var wheelLoaderTap = new TapGestureRecognizer();
            wheelLoaderTap.Tapped += WheelLoader_Tapped;
            var wheelLoaderFrame = new Frame
            {
                Style = StaticStyle("EquipmentFilterEquipmentTypeFrameStyle"),
                GestureRecognizers = { wheelLoaderTap },
                Content = wheelLoaderLabel,
            };

            var trackTypeTractorLabel = new Label
            {
                Style = StaticStyle("EquipmentFilterLabelStyle"),
                Text = AppResources.TrackTypeTractor
            };
            var trackTypeTractorTap = new TapGestureRecognizer();
            trackTypeTractorTap.Tapped += TrackTypeTractor_Tapped;
            var trackTypeTractorFrame = new Frame
            {
                Style = StaticStyle("EquipmentFilterEquipmentTypeFrameStyle"),
                GestureRecognizers = { trackTypeTractorTap },
                Content = trackTypeTractorLabel,
            };

            var motorGraderLabel = new Label
            {
                Style = StaticStyle("EquipmentFilterLabelStyle"),
                Text = AppResources.MotorGrader
            };
            var motorGraderTap = new TapGestureRecognizer();
            motorGraderTap.Tapped += MotorGrader_Tapped;
            var motorGraderFrame = new Frame
            {
                Style = StaticStyle("EquipmentFilterEquipmentTypeFrameStyle"),
                GestureRecognizers = { motorGraderTap },
                Content = motorGraderLabel,
            };

            var soilCompactorLabel = new Label
            {
                Style = StaticStyle("EquipmentFilterLabelStyle"),
                Text = AppResources.SoilCompactor
            };
            var soilCompactorTap = new TapGestureRecognizer();
            soilCompactorTap.Tapped += SoilCompactor_Tapped;
            var soilCompactorFrame = new Frame
            {
                Style = StaticStyle("EquipmentFilterEquipmentTypeFrameStyle"),
                GestureRecognizers = { soilCompactorTap },
                Content = soilCompactorLabel,
            };

            var equipmentTypeGrid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                },
            };
            equipmentTypeGrid.Children.Add(equipmentTypeAllFrame, 0, 0);
            equipmentTypeGrid.Children.Add(wheelLoaderFrame, 1, 0);
            equipmentTypeGrid.Children.Add(trackTypeTractorFrame, 0, 1);
            equipmentTypeGrid.Children.Add(motorGraderFrame, 1, 1);
            equipmentTypeGrid.Children.Add(soilCompactorFrame, 0, 2);

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Padding = new Thickness(20, 40, 20, 20),
                    Children =
                    {
                        serialNumberTitle,
                        includeGrid,
                        serialNumberGrid,
                        machineModelTitle,
                        machineModelGrid,
                        equipmentTypeTitle,
                        equipmentTypeGrid,
                    }
                }
            };

            // Buttons
            var cancelButton = new Button
            {
                Text = AppResources.Cancel,
                BackgroundColor = Color.Transparent,
                BorderWidth = 2,
            };
            cancelButton.SetDynamicResource(Button.BorderColorProperty, "ButtonColor");
            cancelButton.SetDynamicResource(Button.TextColorProperty, "ButtonColor");
            cancelButton.Clicked += Cancel_Clicked;

            var commitButton = new Button
            {
                Text = AppResources.Confirm,
            };
            commitButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "ButtonColor");
            commitButton.SetDynamicResource(Button.TextColorProperty, "WhiteTextColor");
            commitButton.Clicked += Commit_Clicked;

            var buttonGrid = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(20, 0, 20, 20),
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
            };
            buttonGrid.Children.Add(cancelButton, 0, 0);
            buttonGrid.Children.Add(commitButton, 1, 0);

            var root = new StackLayout
            {
                Margin = new Thickness(96, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { scrollView, buttonGrid },
            };
            root.SetDynamicResource(VisualElement.BackgroundColorProperty, "EquipmentFilterBackgroundColor");

            Register("IncludeFrame", includeFrame);
            Register("IncludeTab", includeTab);
            Register("ExcludeFrame", excludeFrame);
            Register("ExcludeTab", excludeTab);
            Register("serialNumberFrame", serialNumberFrame);
            Register("serialNumber", serialNumberEntry);
            Register("EquipmentModelLabel", equipmentModelLabel);
            Register("EquipmentTypeAllFrame", equipmentTypeAllFrame);
            Register("EquipmentTypeAllLabel", equipmentTypeAllLabel);
            Register("WheelLoaderFrame", wheelLoaderFrame);
            Register("WheelLoaderLabel", wheelLoaderLabel);
            Register("TrackTypeTractorFrame", trackTypeTractorFrame);
            Register("TrackTypeTractorLabel", trackTypeTractorLabel);
            Register("MotorGraderFrame", motorGraderFrame);
            Register("MotorGraderLabel", motorGraderLabel);
            Register("SoilCompactorFrame", soilCompactorFrame);
            Register("SoilCompactorLabel", soilCompactorLabel);
            Register("Cancel", cancelButton);
            Register("Commit", commitButton);

            Content = root;

            IncludeFrame = Content.FindByName<Frame>("IncludeFrame");
            IncludeTab = Content.FindByName<Label>("IncludeTab");
            ExcludeFrame = Content.FindByName<Frame>("ExcludeFrame");
            ExcludeTab = Content.FindByName<Label>("ExcludeTab");
            serialNumberFrame = Content.FindByName<Frame>("serialNumberFrame");
            serialNumber = Content.FindByName<Controls.EntryNoUnderline>("serialNumber");
            EquipmentModelLabel = Content.FindByName<Label>("EquipmentModelLabel");
            EquipmentTypeAllFrame = Content.FindByName<Frame>("EquipmentTypeAllFrame");
            EquipmentTypeAllLabel = Content.FindByName<Label>("EquipmentTypeAllLabel");
            WheelLoaderFrame = Content.FindByName<Frame>("WheelLoaderFrame");
            WheelLoaderLabel = Content.FindByName<Label>("WheelLoaderLabel");
            TrackTypeTractorFrame = Content.FindByName<Frame>("TrackTypeTractorFrame");
            TrackTypeTractorLabel = Content.FindByName<Label>("TrackTypeTractorLabel");
            MotorGraderFrame = Content.FindByName<Frame>("MotorGraderFrame");
            MotorGraderLabel = Content.FindByName<Label>("MotorGraderLabel");
            SoilCompactorFrame = Content.FindByName<Frame>("SoilCompactorFrame");
            SoilCompactorLabel = Content.FindByName<Label>("SoilCompactorLabel");
            Cancel = Content.FindByName<Button>("Cancel");
            Commit = Content.FindByName<Button>("Commit");
        }
    }
}
