/*
 * Hides the Shell tab bar, binds a PhoneViewModel, forwards each appearance to it, and opens a
 * VerificationCodePage on tap.
 */
using System;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhonePage : ContentPage
    {
        #region 变量

        PhoneViewModel phoneViewModel;

        #endregion

        public PhonePage()
        {
            InitializeComponent();
            Shell.SetTabBarIsVisible(this, false);
            // The field and BindingContext hold the same instance, so OnAppearing reaches the
            // bound view model.
            this.BindingContext = phoneViewModel = new PhoneViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Also runs when returning from VerificationCodePage.
            phoneViewModel.OnAppearing();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Each tap pushes a fresh page.
            await Navigation.PushAsync(new VerificationCodePage());
        }
    }
}
