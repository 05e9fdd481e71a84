using QuadaFen.Consts;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    public class DateTimeConverter : IValueConverter
    {
        /// <summary>
        /// Shows a DateTime in the app's date-time format (AppConstants' DateFormatString); a null
        /// value shows nothing.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return ((DateTime)value).ToString(DateFormatString.yyyyMMddhhmmss);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
