/*
 * Loads the light theme's resources from its XAML into this dictionary.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Themes {
    public partial class LightTheme : ResourceDictionary {
        public LightTheme() {
            InitializeComponent();
        }
    }
}
