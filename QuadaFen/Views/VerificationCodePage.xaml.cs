/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerificationCodePage : ContentPage
    {
        public VerificationCodePage()
        {
            // Builds the XAML-declared controls; run this before touching any named element.
            InitializeComponent();
        }
    }
}
