/*
 * Converts between a bool and the localized AppResources Yes and No strings for two-way bindings.
 */
using Xamarin.Forms;
using QuadaFen.Resources;
using System;
using System.Globalization;

namespace QuadaFen.Converter
{
    public class BoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true gives Yes. Any other non-null value gives No, and a null value
            // throws here.
            if (value.Equals(true))
            {
                return AppResources.Yes;
            }
            else
            {
                return AppResources.No;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a string exactly equal to AppResources.Yes converts back to true. Every other
            // string gives false, and null throws.
            if (value.Equals(AppResources.Yes))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
