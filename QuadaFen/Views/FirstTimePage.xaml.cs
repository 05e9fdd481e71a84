/*
 * Builds a welcome page wholly in code: a full-screen background and slogan, a column of product
 * images, and a consent area that starts hidden. The route's isfirsttime value reveals that area
 * through IsFirstTime. Once all three consent boxes are checked, a trigger enables Sign-in, and
 * its click stores acceptance, starts push and opens the login page modally. Chinese and English
 * labels are built for the same cells, and the constructor shows one set once InitializeComponent
 * has created them. The link labels and spans push the terms or privacy pages.
 */
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Services;
using QuadaFen.Controls;
using QuadaFen.Resources;
using QuadaFen.Services;
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [QueryProperty("IsFirstTime", "isfirsttime")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstTimePage : ContentPage
    {
        private AbsoluteLayout WelcomeView;
        private Image WelcomeBackground;
        private Image launchSlogan;
        private Grid WelcomeContent;
        private Image globalSolmevo;
        private Image launchProduct;
        private Label ecVersion;
        private Grid TermsGrid;
        /// <summary>
        /// These three boxes are the sources of the Sign-in button's MultiTrigger conditions, so
        /// adding a consent means adding a condition there too.
        /// </summary>
        private CheckBox TermsCheckbox;
        private CheckBox ShareThirdPartyCheckbox;
        private CheckBox ShareOverseasCheckbox;
        private Button LoginButton;
        private Label TermsLabelCN;
        private Label PrivacyLabelCN;
        private Label TermsLabelEN;
        /// <summary>
        /// This is a Grid, not a Label: it puts the terms link, "and" and the privacy link side by
        /// side in three auto-width columns.
        /// </summary>
        private Grid PrivacyLabelEN;
        private Label ShareThirdPartyCNLabel;
        private Label ShareThirdPartyENLabel;
        private Label ShareOverseasCNLabel;
        private Label ShareOverseasENLabel;
        private WebView WebViewPreview;
        private HtmlWebViewSource LoadingWebViewContent;
        private WebViewSaveCookie LoadingWebView;

        /// <summary>
        /// Builds the page only in code; there is no XAML to load.
        /// </summary>
        public FirstTimePage()
        {
            // Every field is null until this runs, so the visibility lines below must come after
            // it.
            InitializeComponent();            

            // The Chinese and English texts share their grid cells, so only one of each pair is
            // shown; as in PopupPrivacyNotice, only an exact "zh-CN" shows the Chinese ones.
            var isCN = System.Globalization.CultureInfo.CurrentUICulture.Name.Equals("zh-CN");
            TermsLabelCN.IsVisible = PrivacyLabelCN.IsVisible = isCN;
            ShareThirdPartyCNLabel.IsVisible = ShareOverseasCNLabel.IsVisible = isCN;
            TermsLabelEN.IsVisible = PrivacyLabelEN.IsVisible = !isCN;
            ShareThirdPartyENLabel.IsVisible = ShareOverseasENLabel.IsVisible = !isCN;
        }       

        /// <summary>
        /// Set from the route (//FirstTimePage?isfirsttime=true); "true" shows the consent boxes and
        /// the Sign-in button, which start hidden.
        /// </summary>
        public string IsFirstTime
        {
            // bool.ToString gives "True" or "False", and the setter ignores case, so the getter's
            // value sets the grid back to the same state.
            get => TermsGrid.IsVisible.ToString();
            // Any value other than "true" in any case hides the grid, including null, since
            // "true".Equals(null) is false.
            set => TermsGrid.IsVisible = "true".Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Stores the acceptance that App.OnStart checks, starts push as MainActivity does once the
        /// policy is accepted, and goes on to sign-in as App.OnStart does without a PIN (OnStart
        /// cleared any PIN before coming here). The same consents are the ones the privacy popup on
        /// the index page asks for, so the new policy counts as accepted too.
        /// </summary>
        private async void SignInButton_Clicked(object sender, EventArgs e)
        {
            // Both flags are set together, so a later check on either one passes.
            AuthService.IsPolicyAccept = true;
            AuthService.IsNewPolicyAccept = true;
            JiguangPush.JPush.Service.StartService();

            // The login page opens modally above this page, and this page stays under it.
            await Shell.Current.Navigation.PushModalAsync(new LoginPage("//IndexPage", true));
        }

        private async void TermsOfUseHyperlink_Tapped(object sender, EventArgs e)
        {
            // A plain push keeps this page instance on the stack, so going back shows the consent
            // boxes with the ticks they had.
            await Shell.Current.Navigation.PushAsync(new TermsOfUsePage(AppResources.TermsOfUseContent, AppResources.TermsOfUse));
        }

        private async void PrivacyNoticeHyperlink_Tapped(object sender, EventArgs e)
        {
            await Shell.Current.Navigation.PushAsync(new LegalNoticePage(AppResources.PrivacyNoticeContent, AppResources.PrivacyNotice));
        }

        /// <summary>
        /// Sign-in becomes enabled only while all three consent boxes are checked, through a
        /// MultiTrigger on the button.
        /// </summary>
        private void InitializeComponent()
        {
            TapGestureRecognizer CreateTap(EventHandler handler)
            {
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += handler;
                return tap;
            }

            Label CreateTextLabel()
            {
                return new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.White,
                    FontSize = 14
                };
            }

            Label CreateLinkLabel(string text, EventHandler handler)
            {
                var label = CreateTextLabel();
                label.Text = text;
                label.TextDecorations = TextDecorations.Underline;
                label.FontAttributes = FontAttributes.Bold;
                label.GestureRecognizers.Add(CreateTap(handler));
                return label;
            }

            Span CreateLinkSpan(string text, EventHandler handler)
            {
                var span = new Span
                {
                    Text = text,
                    TextDecorations = TextDecorations.Underline,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                span.GestureRecognizers.Add(CreateTap(handler));
                return span;
            }

            CheckBox CreateConsentCheckBox(int row)
            {
                var checkBox = new CheckBox
                {
                    ScaleX = 0.9,
                    ScaleY = 0.9,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetRow(checkBox, row);
                Grid.SetColumn(checkBox, 0);
                checkBox.SetDynamicResource(CheckBox.ColorProperty, "CheckBoxUnselectedColor");
                var checkedTrigger = new Trigger(typeof(CheckBox)) { Property = CheckBox.IsCheckedProperty, Value = true };
                checkedTrigger.Setters.Add(new Setter { Property = CheckBox.ColorProperty, Value = new DynamicResource("CheckBoxSelectedColor") });
                checkBox.Triggers.Add(checkedTrigger);
                return checkBox;
            }

            var buttonStyle = new Style(typeof(Button));
            buttonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.Black });
            buttonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            buttonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            buttonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 16d });
            buttonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 48d });
            buttonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("LoginPageButtonDisabledColor") });
            buttonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = new DynamicResource("LoginPageButtonDisabledTextColor") });
            buttonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 6 });

            var normalState = new VisualState { Name = "Normal" };
            normalState.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
            var disabledState = new VisualState { Name = "Disabled" };
            disabledState.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.8 });
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(normalState);
            commonStates.States.Add(disabledState);
            var stateGroups = new VisualStateGroupList();
            stateGroups.Add(commonStates);
            buttonStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = stateGroups });

            Resources = new ResourceDictionary();
            Resources.Add(buttonStyle);

            Shell.SetNavBarIsVisible(this, false);
            Shell.SetTabBarIsVisible(this, false);
            SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");

            WelcomeView = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            AbsoluteLayout.SetLayoutBounds(WelcomeView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(WelcomeView, AbsoluteLayoutFlags.All);

            WelcomeBackground = new Image
            {
                Source = "launch_background",
                Aspect = Aspect.AspectFill
            };
            AbsoluteLayout.SetLayoutBounds(WelcomeBackground, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(WelcomeBackground, AbsoluteLayoutFlags.All);
            WelcomeView.Children.Add(WelcomeBackground);

            launchSlogan = new Image
            {
                Source = "launch_slogan",
                Margin = new Thickness(0, 10, 23, 40),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Aspect = Aspect.AspectFill
            };
            AbsoluteLayout.SetLayoutBounds(launchSlogan, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(launchSlogan, AbsoluteLayoutFlags.All);
            WelcomeView.Children.Add(launchSlogan);

            WelcomeContent = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            AbsoluteLayout.SetLayoutBounds(WelcomeContent, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(WelcomeContent, AbsoluteLayoutFlags.All);

            globalSolmevo = new Image
            {
                Source = "global_solmevo",
                Margin = new Thickness(0, 90, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(globalSolmevo, 0);
            WelcomeContent.Children.Add(globalSolmevo);

            launchProduct = new Image
            {
                Source = "launch_product",
                Margin = new Thickness(0, 30, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(launchProduct, 1);
            WelcomeContent.Children.Add(launchProduct);

            ecVersion = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Text = AppResources.ECVersion,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                Margin = new Thickness(0, 10, 0, 0)
            };
            Grid.SetRow(ecVersion, 2);
            WelcomeContent.Children.Add(ecVersion);

            TermsGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(40, 0),
                RowSpacing = 20,
                ColumnSpacing = 0,
                IsVisible = false
            };
            Grid.SetRow(TermsGrid, 4);

            TermsCheckbox = CreateConsentCheckBox(0);
            ShareThirdPartyCheckbox = CreateConsentCheckBox(1);
            ShareOverseasCheckbox = CreateConsentCheckBox(2);

            LoginButton = new Button
            {
                Text = AppResources.SignIn,
                IsEnabled = false
            };
            Grid.SetRow(LoginButton, 0);
            LoginButton.Clicked += SignInButton_Clicked;

            var consentTrigger = new MultiTrigger(typeof(Button));
            consentTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsChecked", source: TermsCheckbox), Value = true });
            consentTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsChecked", source: ShareThirdPartyCheckbox), Value = true });
            consentTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsChecked", source: ShareOverseasCheckbox), Value = true });
            consentTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("LoginPageButtonEnabledColor") });
            consentTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = new DynamicResource("LoginPageButtonEnabledTextColor") });
            consentTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = true });
            LoginButton.Triggers.Add(consentTrigger);
            TermsGrid.Children.Add(LoginButton);

            var consentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowSpacing = 10,
                ColumnSpacing = 0
            };
            Grid.SetRow(consentGrid, 1);

            consentGrid.Children.Add(TermsCheckbox);

            var termsTextGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            Grid.SetRow(termsTextGrid, 0);
            Grid.SetColumn(termsTextGrid, 1);

            TermsLabelCN = CreateTextLabel();
            Grid.SetRow(TermsLabelCN, 0);
            var termsTextCN = new FormattedString();
            termsTextCN.Spans.Add(new Span { Text = AppResources.TermsRead });
            termsTextCN.Spans.Add(CreateLinkSpan(AppResources.TermsOfUse, TermsOfUseHyperlink_Tapped));
            termsTextCN.Spans.Add(new Span { Text = AppResources.And });
            TermsLabelCN.FormattedText = termsTextCN;
            termsTextGrid.Children.Add(TermsLabelCN);

            PrivacyLabelCN = CreateLinkLabel(AppResources.PrivacyNotice, PrivacyNoticeHyperlink_Tapped);
            Grid.SetRow(PrivacyLabelCN, 1);
            termsTextGrid.Children.Add(PrivacyLabelCN);

            TermsLabelEN = CreateTextLabel();
            TermsLabelEN.Text = AppResources.TermsRead;
            Grid.SetRow(TermsLabelEN, 0);
            termsTextGrid.Children.Add(TermsLabelEN);

            PrivacyLabelEN = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            Grid.SetRow(PrivacyLabelEN, 1);

            var termsOfUseLabelEN = CreateLinkLabel(AppResources.TermsOfUse, TermsOfUseHyperlink_Tapped);
            Grid.SetColumn(termsOfUseLabelEN, 0);
            PrivacyLabelEN.Children.Add(termsOfUseLabelEN);

            var andLabelEN = CreateTextLabel();
            andLabelEN.Text = AppResources.And;
            Grid.SetColumn(andLabelEN, 1);
            PrivacyLabelEN.Children.Add(andLabelEN);

            var privacyNoticeLabelEN = CreateLinkLabel(AppResources.PrivacyNotice, PrivacyNoticeHyperlink_Tapped);
            Grid.SetColumn(privacyNoticeLabelEN, 2);
            PrivacyLabelEN.Children.Add(privacyNoticeLabelEN);

            termsTextGrid.Children.Add(PrivacyLabelEN);
            consentGrid.Children.Add(termsTextGrid);

            consentGrid.Children.Add(ShareThirdPartyCheckbox);

            ShareThirdPartyCNLabel = CreateTextLabel();
            Grid.SetRow(ShareThirdPartyCNLabel, 1);
            Grid.SetColumn(ShareThirdPartyCNLabel, 1);
            var shareThirdPartyTextCN = new FormattedString();
            shareThirdPartyTextCN.Spans.Add(new Span { Text = "我同意示例机械依据" });
            shareThirdPartyTextCN.Spans.Add(CreateLinkSpan(AppResources.PrivacyNotice, PrivacyNoticeHyperlink_Tapped));
            shareThirdPartyTextCN.Spans.Add(new Span { Text = "的规定向第三方信息处理者分享或转移我的个人信息" });
            ShareThirdPartyCNLabel.FormattedText = shareThirdPartyTextCN;
            consentGrid.Children.Add(ShareThirdPartyCNLabel);

            ShareThirdPartyENLabel = CreateTextLabel();
            Grid.SetRow(ShareThirdPartyENLabel, 1);
            Grid.SetColumn(ShareThirdPartyENLabel, 1);
            var shareThirdPartyTextEN = new FormattedString();
            shareThirdPartyTextEN.Spans.Add(new Span { Text = "I agree for Example Machinery to share or transfer my personal information with third party information handlers in accordance with the " });
            shareThirdPartyTextEN.Spans.Add(CreateLinkSpan(AppResources.PrivacyNotice, PrivacyNoticeHyperlink_Tapped));
            ShareThirdPartyENLabel.FormattedText = shareThirdPartyTextEN;
            consentGrid.Children.Add(ShareThirdPartyENLabel);

            consentGrid.Children.Add(ShareOverseasCheckbox);

            ShareOverseasCNLabel = CreateTextLabel();
            Grid.SetRow(ShareOverseasCNLabel, 2);
            Grid.SetColumn(ShareOverseasCNLabel, 1);
            var shareOverseasTextCN = new FormattedString();
            shareOverseasTextCN.Spans.Add(new Span { Text = "我同意示例机械依据" });
            shareOverseasTextCN.Spans.Add(CreateLinkSpan(AppResources.PrivacyNotice, PrivacyNoticeHyperlink_Tapped));
            shareOverseasTextCN.Spans.Add(new Span { Text = "的规定向中国境外第三方分享或转移我的个人信息" });
            ShareOverseasCNLabel.FormattedText = shareOverseasTextCN;
            consentGrid.Children.Add(ShareOverseasCNLabel);

            ShareOverseasENLabel = CreateTextLabel();
            Grid.SetRow(ShareOverseasENLabel, 2);
            Grid.SetColumn(ShareOverseasENLabel, 1);
            var shareOverseasTextEN = new FormattedString();
            shareOverseasTextEN.Spans.Add(new Span { Text = "I agree for Example Machinery to share or transfer my personal information with third parties overseas in accordance with the " });
            shareOverseasTextEN.Spans.Add(CreateLinkSpan(AppResources.PrivacyNotice, PrivacyNoticeHyperlink_Tapped));
            ShareOverseasENLabel.FormattedText = shareOverseasTextEN;
            consentGrid.Children.Add(ShareOverseasENLabel);

            TermsGrid.Children.Add(consentGrid);
            WelcomeContent.Children.Add(TermsGrid);
            WelcomeView.Children.Add(WelcomeContent);

            WebViewPreview = new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(WebViewPreview, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(WebViewPreview, AbsoluteLayoutFlags.All);
            WelcomeView.Children.Add(WebViewPreview);

            LoadingWebViewContent = new HtmlWebViewSource();
            LoadingWebView = new WebViewSaveCookie
            {
                VerticalOptions = LayoutOptions.End,
                IsVisible = false,
                Source = LoadingWebViewContent
            };
            WelcomeView.Children.Add(LoadingWebView);

            Content = WelcomeView;
        }
    }
}
