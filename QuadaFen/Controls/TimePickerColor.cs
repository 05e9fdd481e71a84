/*
 * Subclasses TimePicker without adding any members or behaviour.
 */
using Xamarin.Forms;

namespace QuadaFen.Controls
{
    public class TimePickerColor : TimePicker
    {
        public TimePickerColor() : base()
        {

        }
    }
}
