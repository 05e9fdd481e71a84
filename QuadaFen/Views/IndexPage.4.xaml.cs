using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using QuadaFen.Models;
using QuadaFen.ViewModels;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndexPage : ContentPage
    {
    }
}
