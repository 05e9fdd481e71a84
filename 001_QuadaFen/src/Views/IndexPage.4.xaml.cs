using Octane.Xamarin.Forms.VideoPlayer;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using QuadaFen.Clients;
using QuadaFen.Datas;
using QuadaFen.Interfaces;
using QuadaFen.Models;
using QuadaFen.Serivce;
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
