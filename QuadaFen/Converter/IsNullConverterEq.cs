/*
 * Formats values of several types for display and uses "-' where there is nothing to show. It
 * differs from IsNullConverter only in formatting dates as date plus 24-hour time. Null, empty
 * strings and empty string lists give "-". A list is joined into one string with a line per item,
 * ints and longs pass through as numbers, and other values become Yes or No.
 */
using QuadaFen.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    public class IsNullConverterEq : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "-";
            }
            else if (value is DateTime)
            {
                // Uses the fixed pattern "yyyy-MM-dd HH:mm:ss", a 24-hour clock with seconds,
                // regardless of culture; the culture argument is not used.
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            }
            else if (value is string)
            {
                if (!string.IsNullOrEmpty((string)value))
                {
                    return (string)value;
                }
                else
                {
                    return "-";
                }
            }
            else if (value is long)
            {
                // Long and int values are returned as numbers, not strings.
                return (Int64)value;
            }
            else if (value is int)
            {
                return (int)value;
            }
            else if (value is List<string>)
            {
                // An empty list shows "-"; otherwise items are joined one per line.
                if (((List<string>)value).ToArray().Length == 0)
                {
                    return "-";
                }
                var faultcodes = "";
                for (int i = 0; i < ((List<string>)value).ToArray().Length; i++)
                {
                    faultcodes += ((List<string>)value).ToArray()[i];
                    faultcodes += "\n";
                }
                // Removes the trailing newline, so ["A"] becomes "A" and ["A","B"] becomes "A\nB".
                faultcodes = faultcodes.Substring(0, faultcodes.Length - 1);

                return faultcodes;
            }
            else if (value.Equals(true))
            {
                // Any remaining type shows Yes only for a boxed true; everything else shows No.
                return AppResources.Yes;
            }
            else
            {
                return AppResources.No;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back always gives null.
            return null;
        }
    }
}
