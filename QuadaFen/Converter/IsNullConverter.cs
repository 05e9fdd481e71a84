/*
 * Formats values of several types for display and uses "-" where there is nothing to show. It
 * returns "-" for null, an empty string or an empty string list. Dates become short date strings
 * in the current culture. A list is joined into one string with a line per item. Other values
 * become Yes or No. Conversion back always gives null.
 */
using QuadaFen.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    public class IsNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "-";
            }
            else if (value is DateTime)
            {
                // Uses the current thread culture's short date pattern, with no time part.
                return ((DateTime)value).ToShortDateString();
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
                // Long and int values are returned as numbers, not strings, so the target property
                // converts them itself.
                return (Int64)value;
            }
            else if (value is int)
            {
                return (int)value;
            }
            else if (value is List<string>)
            {
                // An empty list shows "-" rather than an empty string.
                if (((List<string>)value).ToArray().Length == 0)
                {
                    return "-";
                }
                // Each item is followed by a newline, and the trailing newline is cut off below.
                // For example, ["E1","E2"] becomes "E1\nE2".
                var faultcodes = "";
                for (int i = 0; i < ((List<string>)value).ToArray().Length; i++)
                {
                    faultcodes += ((List<string>)value).ToArray()[i];
                    faultcodes += "\n";
                }
                faultcodes = faultcodes.Substring(0, faultcodes.Length - 1);

                return faultcodes;
            }
            else if (value.Equals(true))
            {
                // Reached by any other type. A boxed true shows Yes, while false, a double or any
                // other object shows No.
                return AppResources.Yes;
            }
            else
            {
                return AppResources.No;
            }            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back always gives null, whatever the input.
            return null;
        }
    }
}
