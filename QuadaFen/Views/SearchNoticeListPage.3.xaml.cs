using QuadaFen.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    /// <summary>
    /// アプリ通知の詳細
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchNotificationDetailPage : ContentPage
    {
    }
}
