/*
 * Maps the low, medium and high fault-grade strings to text colors from the application resources.
 * Null, non-string values and unknown grades all use the high text color.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    public class FaultGradeTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var BackdroundColor = string.Empty;
            if (value != null)
            {
                // Using "as string" turns a non-string value into null, which matches no case.
                // That case, like an unknown string, uses FaultHighTextColor.
                switch (value as string)
                {
                    case "低":
                        BackdroundColor = "FaultLowTextColor";
                        break;
                    case "中":
                        BackdroundColor = "FaultMediumTextColor";
                        break;
                    case "高":
                        BackdroundColor = "FaultHighTextColor";
                        break;
                    default:
                        BackdroundColor = "FaultHighTextColor";
                        break;
                }
            }
            else
                BackdroundColor = "FaultHighTextColor";

            // If the key is missing from the resources, the result is Color.Black. If the key
            // holds something that is not a Color, the cast throws.
            Application.Current.Resources.TryGetValue(BackdroundColor, out var color);
            return color != null ? (Color)color : Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
