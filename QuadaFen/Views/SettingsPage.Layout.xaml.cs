/*
 * Builds the settings page's view tree in code. The header shows the bound user name and id. Below
 * it, a pull-to-refresh scroll area holds the phone/e-mail, theme and info rows, an update banner
 * and a sign-out button. Controls bind by property name to the page's BindingContext, and taps go
 * to the page's handlers. Static helpers build grid definitions and place icons, titles, arrows
 * and separators in fixed columns.
 */
using System;
using QuadaFen.Resources;
using QuadaFen.ViewModels;
using QuadaFen.Models;
using QuadaFen.Views;
using QuadaFen.Services;
using NLog;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using iOSPage = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using iOSNavigationPage = Xamarin.Forms.PlatformConfiguration.iOSSpecific.NavigationPage;

namespace QuadaFen.Views
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Both message buttons occupy row 0, column 2 of the header grid, differ only in margin,
        /// and raise the same click handler.
        /// </summary>
        ImageButton AndroidMessage;
        ImageButton IOSMessage;
        StackLayout TopLevelLayout;
        Grid PersonalInfoGrid;
        Grid PhoneGrid;
        Grid EmailGrid;
        Grid DarkModeGrid;
        Grid OtherInfoGrid;
        Grid LegalNoticeGrid;
        Grid ContactUsGrid;
        Grid VersionGrid;
        Grid FeedbackGrid;

        private void InitializeComponent()
        {
            iOSPage.SetUseSafeArea(this, true);
            Shell.SetNavBarIsVisible(this, false);
            SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");
            iOSNavigationPage.SetStatusBarTextColorMode(this, StatusBarTextColorMode.MatchNavigationBarTextLuminosity);

            // Implicit styles for the page
            var imageStyle = new Style(typeof(Image));
            imageStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
            imageStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            imageStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(20, 0, 0, 0) });

            var imageButtonStyle = new Style(typeof(ImageButton));
            imageButtonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });
            imageButtonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
            labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 17d });
            labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("FieldTitleTextColor") });
            labelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(10, 0, 0, 0) });

            var pageLayout = new StackLayout();
            var resources = new ResourceDictionary();
            resources.Add(imageStyle);
            resources.Add(imageButtonStyle);
            resources.Add(labelStyle);
            pageLayout.Resources = resources;

            // Header with user info
            var headerLayout = new StackLayout();
            headerLayout.SetDynamicResource(BackgroundColorProperty, "SettingTopBackgroundColor");

            var userGrid = new Grid
            {
                RowDefinitions = Rows(GridLength.Auto, GridLength.Auto),
                ColumnDefinitions = Columns(GridLength.Auto, GridLength.Star, GridLength.Auto)
            };

            AndroidMessage = new ImageButton { Margin = new Thickness(0, 15, 30, 0) };
            Grid.SetRow(AndroidMessage, 0);
            Grid.SetColumn(AndroidMessage, 2);
            AndroidMessage.SetOnAppTheme<ImageSource>(ImageButton.SourceProperty, "global_message_dark", "global_message_dark");
            AndroidMessage.Clicked += NotificationButton_Clicked;
            userGrid.Children.Add(AndroidMessage);

            IOSMessage = new ImageButton { Margin = new Thickness(0, 0, 22, 0) };
            Grid.SetRow(IOSMessage, 0);
            Grid.SetColumn(IOSMessage, 2);
            IOSMessage.SetOnAppTheme<ImageSource>(ImageButton.SourceProperty, "global_message_dark", "global_message_dark");
            IOSMessage.Clicked += NotificationButton_Clicked;
            userGrid.Children.Add(IOSMessage);

            var userNameLabel = new Label
            {
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(20, 0, 0, 0)
            };
            Grid.SetRow(userNameLabel, 1);
            Grid.SetColumn(userNameLabel, 0);
            Grid.SetColumnSpan(userNameLabel, 3);
            userNameLabel.SetBinding(Label.TextProperty, "UserName");
            userNameLabel.SetDynamicResource(Label.TextColorProperty, "WhiteTextColor");
            userGrid.Children.Add(userNameLabel);

            headerLayout.Children.Add(userGrid);

            var idGrid = new Grid
            {
                RowDefinitions = Rows(GridLength.Auto),
                ColumnDefinitions = Columns(GridLength.Auto, GridLength.Star, GridLength.Auto),
                Margin = new Thickness(0, 10, 0, 10)
            };

            var dealerImage = new Image { Source = "settings_dealer", Margin = new Thickness(20, 10, 10, 0) };
            Grid.SetRow(dealerImage, 0);
            Grid.SetColumn(dealerImage, 0);
            idGrid.Children.Add(dealerImage);

            var idLabel = new Label { FontSize = 16, Margin = new Thickness(0, 10, 10, 0) };
            Grid.SetRow(idLabel, 0);
            Grid.SetColumn(idLabel, 1);
            Grid.SetColumnSpan(idLabel, 2);
            idLabel.SetBinding(Label.TextProperty, "CWSID");
            idLabel.SetDynamicResource(Label.TextColorProperty, "WhiteTextColor");
            idGrid.Children.Add(idLabel);

            headerLayout.Children.Add(idGrid);
            pageLayout.Children.Add(headerLayout);

            // Scrollable settings list
            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy");
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

            var scrollView = new Xamarin.Forms.ScrollView();

            TopLevelLayout = new StackLayout();
            TopLevelLayout.SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");

            var contentGrid = new Grid
            {
                RowDefinitions = Rows(GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto)
            };

            // Personal info: phone and e-mail
            PersonalInfoGrid = new Grid
            {
                RowDefinitions = Rows(GridLength.Star, GridLength.Auto, GridLength.Star),
                RowSpacing = 15,
                Margin = new Thickness(0, 10, 0, 10),
                Padding = new Thickness(0, 15)
            };
            Grid.SetRow(PersonalInfoGrid, 0);
            PersonalInfoGrid.SetBinding(IsVisibleProperty, "IsEditable");
            PersonalInfoGrid.SetDynamicResource(BackgroundColorProperty, "PrimaryColor");

            PhoneGrid = new Grid
            {
                ColumnDefinitions = Columns(GridLength.Auto, GridLength.Auto, GridLength.Star, GridLength.Auto)
            };
            Grid.SetRow(PhoneGrid, 0);
            var phoneTap = new TapGestureRecognizer();
            phoneTap.Tapped += PhoneGrid_Tapped;
            PhoneGrid.GestureRecognizers.Add(phoneTap);

            var phoneIcon = CreateIcon("settings_phone");
            phoneIcon.VerticalOptions = LayoutOptions.Center;
            PhoneGrid.Children.Add(phoneIcon);

            var phoneTitle = CreateTitle(AppResources.PhoneNumber);
            phoneTitle.VerticalOptions = LayoutOptions.Center;
            PhoneGrid.Children.Add(phoneTitle);

            var mobileLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
            Grid.SetColumn(mobileLabel, 2);
            mobileLabel.SetBinding(Label.TextProperty, "Mobile");
            PhoneGrid.Children.Add(mobileLabel);

            PhoneGrid.Children.Add(CreateArrow(3));
            PersonalInfoGrid.Children.Add(PhoneGrid);

            PersonalInfoGrid.Children.Add(CreateSeparator(1, PersonalInfoGrid));

            EmailGrid = new Grid
            {
                ColumnDefinitions = Columns(GridLength.Auto, GridLength.Auto, GridLength.Star, GridLength.Auto)
            };
            Grid.SetRow(EmailGrid, 2);
            var emailTap = new TapGestureRecognizer();
            emailTap.Tapped += EmailGrid_Tapped;
            EmailGrid.GestureRecognizers.Add(emailTap);

            EmailGrid.Children.Add(CreateIcon("settings_email"));
            EmailGrid.Children.Add(CreateTitle(AppResources.Email));

            var emailLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.MiddleTruncation
            };
            Grid.SetColumn(emailLabel, 2);
            emailLabel.SetBinding(Label.TextProperty, "Email");
            EmailGrid.Children.Add(emailLabel);

            EmailGrid.Children.Add(CreateArrow(3));
            PersonalInfoGrid.Children.Add(EmailGrid);

            contentGrid.Children.Add(PersonalInfoGrid);

            // Theme
            DarkModeGrid = new Grid
            {
                ColumnDefinitions = Columns(GridLength.Auto, GridLength.Auto, GridLength.Star, GridLength.Auto),
                RowSpacing = 15,
                Margin = new Thickness(0, 0, 0, 10),
                Padding = new Thickness(0, 15)
            };
            Grid.SetRow(DarkModeGrid, 1);
            DarkModeGrid.SetDynamicResource(BackgroundColorProperty, "PrimaryColor");
            var darkModeTap = new TapGestureRecognizer();
            darkModeTap.Tapped += DarkModeGrid_Tapped;
            DarkModeGrid.GestureRecognizers.Add(darkModeTap);

            var themeIcon = CreateIcon("settings_theme");
            themeIcon.Margin = new Thickness(22, 0, 0, 0);
            DarkModeGrid.Children.Add(themeIcon);

            DarkModeGrid.Children.Add(CreateTitle(AppResources.DarkMode));

            var themeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetColumn(themeLabel, 2);
            themeLabel.SetBinding(Label.TextProperty, "CurrentTheme");
            DarkModeGrid.Children.Add(themeLabel);

            DarkModeGrid.Children.Add(CreateArrow(3));
            contentGrid.Children.Add(DarkModeGrid);

            // Other info: privacy notice, contact, about, feedback
            OtherInfoGrid = new Grid
            {
                RowDefinitions = Rows(GridLength.Star, GridLength.Auto, GridLength.Star, GridLength.Auto, GridLength.Star, GridLength.Auto, GridLength.Star),
                RowSpacing = 15,
                Margin = new Thickness(0, 0, 0, 10),
                Padding = new Thickness(0, 15)
            };
            Grid.SetRow(OtherInfoGrid, 2);
            OtherInfoGrid.SetDynamicResource(BackgroundColorProperty, "PrimaryColor");

            LegalNoticeGrid = new Grid
            {
                ColumnDefinitions = Columns(GridLength.Auto, GridLength.Star, GridLength.Auto)
            };
            Grid.SetRow(LegalNoticeGrid, 0);
            var legalTap = new TapGestureRecognizer();
            legalTap.Tapped += LegalNoticeGrid_Tapped;
            LegalNoticeGrid.GestureRecognizers.Add(legalTap);
            LegalNoticeGrid.Children.Add(CreateIcon("settings_legal"));
            LegalNoticeGrid.Children.Add(CreateTitle(AppResources.PrivacyNotice));
            LegalNoticeGrid.Children.Add(CreateArrow(2));
            OtherInfoGrid.Children.Add(LegalNoticeGrid);

            OtherInfoGrid.Children.Add(CreateSeparator(1, OtherInfoGrid));

            ContactUsGrid = new Grid
            {
                ColumnDefinitions = Columns(GridLength.Auto, GridLength.Star, GridLength.Auto)
            };
            Grid.SetRow(ContactUsGrid, 2);
            var contactTap = new TapGestureRecognizer();
            contactTap.Tapped += ContactUsGrid_Tapped;
            ContactUsGrid.GestureRecognizers.Add(contactTap);
            ContactUsGrid.Children.Add(CreateIcon("settings_contact"));
            ContactUsGrid.Children.Add(CreateTitle(AppResources.ContactUs));
            ContactUsGrid.Children.Add(CreateArrow(2));
            OtherInfoGrid.Children.Add(ContactUsGrid);

            OtherInfoGrid.Children.Add(CreateSeparator(3, OtherInfoGrid));

            VersionGrid = new Grid
            {
                ColumnDefinitions = Columns(GridLength.Auto, GridLength.Star, GridLength.Auto)
            };
            Grid.SetRow(VersionGrid, 4);
            var versionTap = new TapGestureRecognizer();
            versionTap.Tapped += VersionGrid_Tapped;
            VersionGrid.GestureRecognizers.Add(versionTap);
            VersionGrid.Children.Add(CreateIcon("settings_version"));
            VersionGrid.Children.Add(CreateTitle(AppResources.About));
            VersionGrid.Children.Add(CreateArrow(2));
            OtherInfoGrid.Children.Add(VersionGrid);

            OtherInfoGrid.Children.Add(CreateSeparator(5, OtherInfoGrid));

            FeedbackGrid = new Grid
            {
                ColumnDefinitions = Columns(GridLength.Auto, GridLength.Star, GridLength.Auto)
            };
            Grid.SetRow(FeedbackGrid, 6);
            FeedbackGrid.SetBinding(IsVisibleProperty, "IsFeedback");
            var feedbackTap = new TapGestureRecognizer();
            feedbackTap.Tapped += FeedbackGrid_Tapped;
            FeedbackGrid.GestureRecognizers.Add(feedbackTap);
            FeedbackGrid.Children.Add(CreateIcon("settings_feedback"));
            FeedbackGrid.Children.Add(CreateTitle(AppResources.Feedback));
            FeedbackGrid.Children.Add(CreateArrow(2));
            OtherInfoGrid.Children.Add(FeedbackGrid);

            contentGrid.Children.Add(OtherInfoGrid);

            // Version update button
            var updateGrid = new Grid { Margin = new Thickness(20, 40, 20, 0) };
            Grid.SetRow(updateGrid, 3);
            updateGrid.SetBinding(IsVisibleProperty, "IsUpdateVisible");

            var updateFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 5f,
                HeightRequest = 50,
                Padding = new Thickness(0)
            };
            updateFrame.SetDynamicResource(BackgroundColorProperty, "UpdateVersionButtonColor");

            var updateContentGrid = new Grid
            {
                ColumnDefinitions = Columns(GridLength.Auto, GridLength.Star)
            };

            var updateImage = new Image { Source = "global_update" };
            Grid.SetColumn(updateImage, 0);
            updateContentGrid.Children.Add(updateImage);

            var iosUpdateLabel = new Label
            {
                FontSize = 14,
                Text = AppResources.VersionUpdateIOS,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(iosUpdateLabel, 1);
            iosUpdateLabel.SetBinding(IsVisibleProperty, "IsIOS");
            iosUpdateLabel.SetDynamicResource(Label.TextColorProperty, "WhiteTextColor");
            var iosUpdateTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            iosUpdateTap.Tapped += VersionUpdate_Tapped;
            iosUpdateLabel.GestureRecognizers.Add(iosUpdateTap);
            updateContentGrid.Children.Add(iosUpdateLabel);

            var androidUpdateLabel = new Label
            {
                FontSize = 14,
                Text = AppResources.VersionUpdateAndroid
            };
            Grid.SetColumn(androidUpdateLabel, 1);
            androidUpdateLabel.SetBinding(IsVisibleProperty, "IsAndroid");
            androidUpdateLabel.SetDynamicResource(Label.TextColorProperty, "WhiteTextColor");
            var androidUpdateTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            androidUpdateTap.Tapped += VersionUpdate_Tapped;
            androidUpdateLabel.GestureRecognizers.Add(androidUpdateTap);
            updateContentGrid.Children.Add(androidUpdateLabel);

            updateFrame.Content = updateContentGrid;
            updateGrid.Children.Add(updateFrame);
            contentGrid.Children.Add(updateGrid);

            // Sign out
            var signOutButton = new Button
            {
                Text = AppResources.SignOut,
                HeightRequest = 48,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["transparentBackgroundButton"],
                Margin = new Thickness(20),
                BorderWidth = 2
            };
            Grid.SetRow(signOutButton, 4);
            signOutButton.SetBinding(Button.CommandProperty, "LogoutCommand");
            contentGrid.Children.Add(signOutButton);

            TopLevelLayout.Children.Add(contentGrid);
            scrollView.Content = TopLevelLayout;
            refreshView.Content = scrollView;
            pageLayout.Children.Add(refreshView);

            Content = pageLayout;
        }

        /// <summary>
        /// Each GridLength becomes one row in argument order, so Rows(Auto, Star) yields an Auto
        /// row followed by a Star row.
        /// </summary>
        static RowDefinitionCollection Rows(params GridLength[] heights)
        {
            var rows = new RowDefinitionCollection();
            foreach (var height in heights)
                rows.Add(new RowDefinition { Height = height });
            return rows;
        }

        static ColumnDefinitionCollection Columns(params GridLength[] widths)
        {
            var columns = new ColumnDefinitionCollection();
            foreach (var width in widths)
                columns.Add(new ColumnDefinition { Width = width });
            return columns;
        }

        /// <summary>
        /// Icons take column 0 and titles column 1. Four-column rows put their value label in
        /// column 2 and pass 3 to CreateArrow, while three-column rows pass 2.
        /// </summary>
        static Image CreateIcon(string source)
        {
            var icon = new Image { Source = source };
            Grid.SetColumn(icon, 0);
            return icon;
        }

        static Label CreateTitle(string text)
        {
            var title = new Label { Padding = new Thickness(5, 0, 0, 0), Text = text };
            Grid.SetColumn(title, 1);
            return title;
        }

        static Image CreateArrow(int column)
        {
            var arrow = new Image
            {
                Source = "global_rightarrow",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 20, 0)
            };
            Grid.SetColumn(arrow, column);
            return arrow;
        }

        /// <summary>
        /// X2 is bound to the given grid's Width, so the line stretches as that grid resizes. The
        /// 60-unit left margin indents its start.
        /// </summary>
        static Line CreateSeparator(int row, Grid widthSource)
        {
            var line = new Line
            {
                X1 = 0,
                Y1 = 0,
                Y2 = 0,
                Margin = new Thickness(60, 0, 0, 0)
            };
            Grid.SetRow(line, row);
            line.SetBinding(Line.X2Property, new Binding("Width", source: widthSource));
            line.SetDynamicResource(Shape.StrokeProperty, "SeparatorLineColor");
            return line;
        }
    }
}
