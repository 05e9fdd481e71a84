using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    public class OppositeBoolConverter : IValueConverter
    {
        /// <summary>
        /// Negates a bool, e.g. to show a view while IsBusy or HasValue is false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
