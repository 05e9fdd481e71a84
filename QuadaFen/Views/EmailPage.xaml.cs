/*
 * Shows a page for one email address, hides the shell tab bar, and binds to a view model built
 * from that address, which is told whenever the page appears.
 */
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailPage : ContentPage
    {
        EmailViewModel emailViewModel;

        public EmailPage(string email)
        {
            InitializeComponent();

            Shell.SetTabBarIsVisible(this, false);

            // The binding context is also kept in the field so that OnAppearing can reach the same
            // view model.
            BindingContext = emailViewModel = new EmailViewModel(email);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            emailViewModel.OnAppearing();
        }

    }
}
