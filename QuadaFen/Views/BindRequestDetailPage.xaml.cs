/*
 * Shows one bind request's details by passing its id to a new view model, which becomes the page's
 * binding source.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuadaFen.ViewModels;
using QuadaFen.Util;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BindRequestDetailPage : ContentPage
    {    
        public BindRequestDetailPage(long id)
        {
            Logger.o.Info("BindRequestDetailPage");
            InitializeComponent();
            BindRequestDetailViewModel vm = new BindRequestDetailViewModel(id);
            // Set after InitializeComponent, so the bindings declared in XAML resolve against this
            // view model.
            BindingContext = vm;
        }
    }
}
