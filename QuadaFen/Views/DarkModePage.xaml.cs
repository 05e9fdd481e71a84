/*
 * Builds a page with its tab bar hidden, bound to a new DarkModeViewModel, that reruns
 * ThemeService.ReloadImages on TopLevelLayout whenever a ThemeService sends "ThemeChanged".
 */
using QuadaFen.Services;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DarkModePage : ContentPage
    {
        public DarkModePage()
        {
            InitializeComponent();
            Shell.SetTabBarIsVisible(this, false);
            this.BindingContext = new DarkModeViewModel();
            // Only messages sent by a ThemeService reach this handler.
            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) => {
                QuadaFen.Services.ThemeService.ReloadImages(TopLevelLayout);
            });
        }
    }
}
