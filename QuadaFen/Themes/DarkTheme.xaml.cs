/*
 * Code-behind for a resource dictionary whose entries are declared in its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Themes {
    public partial class DarkTheme : ResourceDictionary {
        public DarkTheme() {
            // Loads the resources declared in the XAML into this dictionary.
            InitializeComponent();
        }
    }
}
