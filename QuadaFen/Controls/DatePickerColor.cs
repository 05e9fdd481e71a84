using Xamarin.Forms;

namespace QuadaFen.Controls
{
    /// <summary>
    /// Empty subclass that gives picker styling a distinct type to target.
    /// </summary>
    public class DatePickerColor : DatePicker
    {
        public DatePickerColor()
        {
        }
    }
}
