/*
 * Picks a background color for an online-status string in list form. "Online" and "Others", with
 * their Chinese forms, get their own colors, and every other value gets Color.Transparent.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    public class StatusBoxViewListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a string becomes null and so is transparent.
            var onlineStatus = value as string;
            switch(onlineStatus)
            {
                case "Online":
                case "在线":
                    return Color.FromHex("#E6FFFC");
                case "Others":
                case "其他":
                    return Color.FromHex("#E3E3E3");
                default:
                    // Unlike StatusBoxViewConverter, an unknown status or null draws no background
                    // here instead of the "Others" color.
                    return Color.Transparent;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
