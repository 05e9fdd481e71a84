using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuadaFen.Models;
using QuadaFen.Controls;

using QuadaFen.ViewModels;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentListPage : ContentPage
    {
    }
}
