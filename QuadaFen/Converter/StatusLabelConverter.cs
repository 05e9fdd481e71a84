/*
 * Picks a label text color from an online-status string: one color for "Online" or its Chinese
 * form, and a second color for every other value, null included.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    public class StatusLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var onlineStatus = value as string;
            // Any value that is not a string becomes null and gets the second color, as any status
            // other than online does.
            switch(onlineStatus)
            {
                case "Online":
                case "在线":
                    return Color.FromHex("#2CA496");
                default:
                    return Color.FromHex("#666465");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
