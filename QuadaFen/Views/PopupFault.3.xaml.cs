using Rg.Plugins.Popup.Contracts;
using QuadaFen.Models;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    /// <summary>
    /// 接地查询搜索的界面86
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupFault : Rg.Plugins.Popup.Pages.PopupPage
    {
    }
}
