/*
 * Shows a web shop page in a WebView with back and forward buttons. The Init flag, set in the
 * constructor, makes only the first load show a refreshing popup: Navigating opens it, and the
 * first Navigated closes it and clears the flag. After each navigation and each button press, the
 * forward button image is reset from CanGoForward. Android uses one fixed image, while other
 * platforms use theme-dependent images.
 */
using QuadaFen.Util;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuadaFen.Resources;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EShopPage : ContentPage
    {
        /// <summary>
        /// True from construction until the first Navigated event, so later navigations skip the
        /// popup.
        /// </summary>
        public bool Init { get; set; }

        public EShopPage()
        {
            Logger.o.Info("EShopPage()");
            InitializeComponent();
            Init = true;
            // Assigning Source starts the first load, so Navigating fires while Init is still
            // true.
            EShopWebView.Source = "https://eshop.example/wscshop/showcase/homepage?kdt_id=000000000";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void EShopWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            Logger.o.Info("EShopWebView_Navigating");
            if (Init)
            {
                await PopupH5Refreshing.DisplayAsync();
            }
        }

        private async void EShopWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Logger.o.Info("EShopWebView_Navigated");
            if (Init)
            {
                await PopupH5Refreshing.Close();
                // Cleared only after closing, so the popup is opened and closed once per page
                // instance.
                Init = false;
            }

            // Returning false makes the timer fire once; the forward check runs 50 ms after
            // Navigated, marshalled to the main thread.
            Device.StartTimer(TimeSpan.FromMilliseconds(50), () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        ForwardImageButton.Source = EShopWebView.CanGoForward ? "global_forward" : "global_forward_invalid";
                    }
                    else
                    {
                        if (EShopWebView.CanGoForward)
                        {
                            // Off Android, SetOnAppTheme uses the first image under the light
                            // theme and the second under the dark theme.
                            ForwardImageButton.SetOnAppTheme<string>(ImageButton.SourceProperty, "global_forward_dark", "global_forward_white");
                        }
                        else
                        {
                            ForwardImageButton.Source = "global_forward_invalid";
                        }
                    }
                });
                return false;
            });
        }

        private async void OnBackButtonClicked(object sender, EventArgs e)
        {
            if(EShopWebView.CanGoBack)
            {
                EShopWebView.GoBack();
            }
            else
            {
                // With no web history left, Back leaves this page by popping it from the
                // navigation stack.
                await Navigation.PopAsync();
            }

            // Unlike Navigated, this reads CanGoForward right after the button action, with no
            // delay.
            if (Device.RuntimePlatform == Device.Android)
            {
                ForwardImageButton.Source = EShopWebView.CanGoForward ? "global_forward" : "global_forward_invalid";
            }
            else
            {
                if (EShopWebView.CanGoForward)
                {
                    ForwardImageButton.SetOnAppTheme<string>(ImageButton.SourceProperty, "global_forward_dark", "global_forward_white");
                }
                else
                {
                    ForwardImageButton.Source = "global_forward_invalid";
                }
            }
        }

        private void OnForwardButtonClicked(object sender, EventArgs e)
        {
            // Guarded so pressing forward at the end of history does nothing except refresh the
            // image.
            if (EShopWebView.CanGoForward)
            {
                EShopWebView.GoForward();
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                ForwardImageButton.Source = EShopWebView.CanGoForward ? "global_forward" : "global_forward_invalid";
            }
            else
            {
                if (EShopWebView.CanGoForward)
                {
                    ForwardImageButton.SetOnAppTheme<string>(ImageButton.SourceProperty, "global_forward_dark", "global_forward_white");
                }
                else
                {
                    ForwardImageButton.Source = "global_forward_invalid";
                }
            }
        }
    }
}
