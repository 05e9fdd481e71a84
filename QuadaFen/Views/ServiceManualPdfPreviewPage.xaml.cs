/*
 * Previews a PDF from a URL in a web view and lets the user download it through a
 * ServiceManualViewModel whose download record holds the content ID and language given to the
 * constructor. On iOS the toolbar handler downloads for other apps directly. Elsewhere it first
 * asks between internal and external storage, and external maps to the same other-apps download.
 * An in-progress flag turns repeated taps into a toast instead of a second download. When the page
 * disappears, a file downloaded for other apps is removed and its path cleared.
 */
using System;
using QuadaFen.Resources;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceManualPdfPreviewPage : ContentPage
    {
        private ServiceManualViewModel _viewModel;

        public int CurrentPageLevel { get; set; }
        public bool InProgress { get; set; }
        public ServiceManualPdfPreviewPage(string url, long contentID, string language)
        {
            Logger.o.Info("ServiceManualPdfPreviewPage()");
            InitializeComponent();
            BindingContext = _viewModel = new ServiceManualViewModel();

            _viewModel.Download.ContentID = contentID;
            _viewModel.Download.Language = language;

            PdfPreviewWebView.Source = url;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Stack depth at which this page sits, refreshed each time it appears.
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        protected override void OnDisappearing()
        {
            if (!string.IsNullOrEmpty(_viewModel.Download.Path))
            {
                // Only files fetched with the other-apps type are deleted here; an
                // internal-storage download keeps its file.
                if (_viewModel.Download.Type == Consts.DownloadOptions.OtherApps)
                {
                    Utility.RemovePDF(_viewModel.Download.Path);
                    // Clearing the path stops a later disappearance from trying to remove the same
                    // file again.
                    _viewModel.Download.Path = string.Empty;
                }
            }

            base.OnDisappearing();
        }

        private async void DownloadManualToobar_Clicked(object sender, EventArgs e)
        {
            try
            {
                Logger.o.Info("ServiceManualPdfPreviewPage DownloadManualToobar_Clicked");
                if (!InProgress)
                {
                    InProgress = true;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        _viewModel.Download.Type = Consts.DownloadOptions.OtherApps;
                        await _viewModel.OnDownloadCommand();
                    }
                    else
                    {
                        string[] buttons = new string[] { AppResources.InternalStorage, AppResources.ExternalStorage };
                        var action = await DisplayActionSheet(AppResources.DownloadOptions, AppResources.Cancel, null, buttons);
                        // The choice is matched against the localized option labels; Cancel or
                        // dismissing the sheet starts no download.
                        if (action == AppResources.InternalStorage)
                        {
                            _viewModel.Download.Type = Consts.DownloadOptions.InternalStorage;
                            await _viewModel.OnInternalStorageCommand();
                        }
                        else if (action == AppResources.ExternalStorage)
                        {
                            _viewModel.Download.Type = Consts.DownloadOptions.OtherApps;
                            await _viewModel.OnDownloadCommand();
                        }
                    }
                    // Reset only when the awaited command returns normally; an exception skips
                    // this line and the catch block resets the flag instead.
                    InProgress = false;
                }
                else
                {
                    await PopupToast.Display(AppResources.DownloadInProgress, null);
                }
            }
            catch (Exception ex)
            {
                // Restores the other-apps type so that the disappearing cleanup still applies to
                // any path the failed download left set.
                _viewModel.Download.Type = Consts.DownloadOptions.OtherApps;
                InProgress = false;
                Logger.o.Info("DownloadPdfToobar_Clicked:" + ex.Message);
            }
        }
    }
}
