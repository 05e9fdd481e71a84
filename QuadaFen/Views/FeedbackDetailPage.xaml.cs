/*
 * Shows a web page at the given URL under the given title, with a loading label visible from the
 * start of each navigation until it ends.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackDetailPage : ContentPage
    {
        public FeedbackDetailPage(string url, string pageType)
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates FeedbackWebView.
            FeedbackWebView.Source = url;
            Title = pageType;
        }

        private void FeedbackWebviewNavigating(object sender, WebNavigatingEventArgs e)
        {
            //Loading indicator
            labelLoading.IsVisible = true;
        }

        /// <summary>
        /// The label is hidden whatever the navigation result, including failures.
        /// </summary>
        private void FeedbackWebviewNavigated(object sender, WebNavigatedEventArgs e)
        {
            //Loading indicator
            labelLoading.IsVisible = false;
        }
    }
}
