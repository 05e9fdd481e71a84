/*
 * Maps a numeric status code, given as any value whose text parses as an int, to a text color from
 * the application resources. Code 50 uses the rejected key, 60 uses the approved key, and every
 * other case uses the pending key, including null and values that do not parse.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    public class StatusTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string BackdroundColor;
            if (value != null)
            {
                // A failed parse leaves status at 0. For example, "abc" becomes 0 and falls into
                // the pending default, while "60" becomes 60 and selects StatusApprovedTextColor.
                int.TryParse(value.ToString(), out int status);
                switch (status)
                {
                    case 50: BackdroundColor = "StatusRejectedTextColor"; break;
                    case 60: BackdroundColor = "StatusApprovedTextColor"; break;
                    default: BackdroundColor = "StatusPendingTextColor"; break;
                }
            }
            else
                BackdroundColor = "StatusPendingTextColor";

            // If the key is missing from the resources, the result is Color.Black. If the key
            // holds something that is not a Color, the cast throws.
            Application.Current.Resources.TryGetValue(BackdroundColor, out object color);
            return color != null ? (Color)color : Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
