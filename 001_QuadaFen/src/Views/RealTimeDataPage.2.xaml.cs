using QuadaFen.ViewModels;
using QuadaFen.Views.Generic;
using Rg.Plugins.Popup.Services;
using QuadaFen.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static QuadaFen.Helpers.ConstValue;
using static QuadaFen.Helpers.Logger;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RealTimeDataPage : ContentPage
    {
    }
}
