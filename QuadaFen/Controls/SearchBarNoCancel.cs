/*
 * A search bar subclass adding no behaviour beyond the base SearchBar.
 */
using Xamarin.Forms;

namespace QuadaFen.Controls
{
    public class SearchBarNoCancel : SearchBar
    {
        public SearchBarNoCancel()
        {
        }
    }
}
