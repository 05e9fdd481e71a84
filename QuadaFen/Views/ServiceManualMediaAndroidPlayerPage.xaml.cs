/*
 * Plays a service-manual video by loading the given URL into a WebView. Through MessagingCenter it
 * asks for landscape while the page is on screen and for portrait when it leaves. A refresh popup
 * is shown until the WebView's first navigation completes.
 */
using QuadaFen.Util;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceManualMediaAndroidPlayerPage : ContentPage
    {
        /// <summary>
        /// Holds the Shell navigation stack's count as of the page's most recent appearance.
        /// </summary>
        public int CurrentPageLevel { get; set; }

        /// <summary>
        /// This flag is never reset, so once any navigation has finished the popup stays away for
        /// the rest of the page's life.
        /// </summary>
        private bool _navigated;

        public ServiceManualMediaAndroidPlayerPage(string url)
        {
            Logger.o.Info("ServiceManualMediaAndroidPlayerPage()");
            InitializeComponent();
            MediaPlayerWebView.Source = url;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
            // MainActivity turns the screen to landscape while the video page is shown.
            MessagingCenter.Send(this, "setLandscape");
            // Returning to the page after the video has loaded skips the popup; before that, every
            // appearance shows it again.
            if (!_navigated)
                await PopupRefreshing.DisplayAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Back to portrait when the video page leaves the screen.
            MessagingCenter.Send(this, "setPortrait");
        }

        private async void MediaPlayerWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            _navigated = true;
            // Closes the popup that OnAppearing opened once loading finishes.
            await PopupRefreshing.Close();
        }
    }
}
