using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    public class DateConverter : IValueConverter
    {
        /// <summary>
        /// Shows the date part of a DateTime as yyyy-MM-dd; a null date shows nothing.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return ((DateTime)value).ToString("yyyy-MM-dd");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
