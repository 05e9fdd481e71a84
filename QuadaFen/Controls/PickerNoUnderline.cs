using Xamarin.Forms;

namespace QuadaFen.Controls
{
    /// <summary>
    /// Empty subclass that gives picker styling a distinct type to target.
    /// </summary>
    public class PickerNoUnderline : Picker
    {
        public PickerNoUnderline()
        {
        }
    }
}
