using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    public class DateTimeLongConverter : IValueConverter
    {
        /// <summary>
        /// Shows a DateTime with date and time, e.g. 2020-01-02 03:04:05 with a 24-hour clock; "-"
        /// stands for a missing time, as in the fault rows' other fields.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "-";
            }
            return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
