/*
 * Maps a machine type name, in either English or Chinese, to the name of an equipment image
 * resource. Null and unknown types give "global_nodata". The result is a plain string, so the
 * binding target must accept an image name given as a string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    public class MachineTypeImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = string.Empty;
            if(value != null)
            {
                // Each machine type is listed twice, once in Chinese and once in English, and both
                // spellings map to the same image. For example, "Wheel Loader" gives
                // "equipment_wl".
                switch (value.ToString())
                {
                    case "平地机":
                        str = "equipment_mg";
                        break;
                    case "Motor Grader":
                        str = "equipment_mg";
                        break;
                    case "压路机":
                        str = "equipment_sc";
                        break;
                    case "Soil Compactor":
                        str = "equipment_sc";
                        break;
                    case "推土机":
                        str = "equipment_tt";
                        break;
                    case "Track Type Tractor":
                        str = "equipment_tt";
                        break;
                    case "装载机":
                        str = "equipment_wl";
                        break;
                    case "Wheel Loader":
                        str = "equipment_wl";
                        break;
                    // Matching is exact, so different casing or extra spaces also end here.
                    default:
                        str = "global_nodata";
                        break;
                }
            }
            else
            {
                str = "global_nodata";
            }
            // Returns a string, not an ImageSource.
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
