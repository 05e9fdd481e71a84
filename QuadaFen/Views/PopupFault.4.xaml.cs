/*
 * A popup page whose layout comes from compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupFault : PopupPage
    {
        public PopupFault()
        {
            // Builds the XAML-declared content, so it must run before any of it is used.
            InitializeComponent();
        }
    }
}
