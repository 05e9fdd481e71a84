/*
 * Code-behind for a popup page built from compiled XAML, adding no behavior beyond loading that
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using QuadaFen.ViewModels;
using QuadaFen.Resources;
using QuadaFen.Converter;
using QuadaFen.Controls;

namespace QuadaFen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FaultAlertFilterPage : PopupPage
	{
		public FaultAlertFilterPage()
		{
			// Builds the XAML-declared elements, so anything named in the XAML is null until this
			// call runs.
			InitializeComponent();
		}
	}
}
