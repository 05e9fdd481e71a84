/*
 * Hosts a web view pointed at the URL passed to the constructor and covers it with a refreshing
 * popup until the first navigation completes. The appearing handler opens the popup, and the web
 * view's navigated handler closes it and sets a flag so that later appearances show no popup.
 */
using QuadaFen.Util;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceManualMediaIOSPlayerPage : ContentPage
    {
        public int CurrentPageLevel { get; set; }

        private bool _navigated;

        public ServiceManualMediaIOSPlayerPage(string url)
        {
            Logger.o.Info("ServiceManualMediaIOSPlayerPage()");
            InitializeComponent();
            MediaPlayerWebView.Source = url;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
            // Checked so that returning to the page after the content has loaded does not reopen a
            // popup that nothing would close.
            if (!_navigated)
                await PopupRefreshing.DisplayAsync();
        }

        private async void MediaPlayerWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            _navigated = true;
            await PopupRefreshing.Close();
        }
    }
}
