using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    public class EmptyStringToBoolConverter : IValueConverter
    {
        /// <summary>
        /// True for a null or empty string, so a placeholder label stays visible until the label
        /// it is bound to has text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
