/*
 * Maps the low, medium and high fault-grade strings to background colors from the application
 * resources. Null, non-string values and unknown grades all use the high color.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    public class FaultGradeColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var BackdroundColor = string.Empty;
            if (value != null)
            {
                // Using "as string" turns a non-string value into null, which matches no case and
                // lands in the default.
                switch (value as string)
                {
                    case "低":
                        BackdroundColor = "FaultLowBgColor";
                        break;
                    case "中":
                        BackdroundColor = "FaultMediumBgColor";
                        break;
                    case "高":
                        BackdroundColor = "FaultHighBgColor";
                        break;
                    // An unrecognised grade is shown with the high-grade background, the same as
                    // an explicit high grade.
                    default:
                        BackdroundColor = "FaultHighBgColor";
                        break;
                }
            }
            else
                BackdroundColor = "FaultHighBgColor";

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
