/*
 * Picks a background color for an online-status string, using one color for "Online" or its
 * Chinese form and another for every other value, null included.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    public class StatusBoxViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a string becomes null and takes the default branch.
            var onlineStatus = value as string;
            switch(onlineStatus)
            {
                case "Online":
                case "在线":
                    return Color.FromHex("#E6FFFC");
                case "Others":
                case "其他":
                    return Color.FromHex("#E3E3E3");
                // The default returns the same color as "Others", so unknown statuses look like
                // "Others" here.
                default:
                    return Color.FromHex("#E3E3E3");
            }
           
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
