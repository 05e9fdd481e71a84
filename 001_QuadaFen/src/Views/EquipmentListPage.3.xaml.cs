using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuadaFen.Models;
using QuadaFen.Controls.Runtime;
using QuadaFen.Controls;
using QuadaFen.Common;
using QuadaFen.Views.Popup1;

using QuadaFen.Views.Message;
using QuadaFen.ViewModels;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentListPage : ContentPage
    {
    }
}
