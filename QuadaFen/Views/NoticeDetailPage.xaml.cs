/*
 * Compiled XAML page that builds its controls, then binds them to a new notice detail view model.
 */
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationDetailPage : ContentPage
    {
        public NotificationDetailPage()
        {
            InitializeComponent();
            // Each page instance gets its own view model, so state is never shared between pages.
            this.BindingContext = new NoticeDetailViewModel();
        }
    }
}
