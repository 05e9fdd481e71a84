/*
 * Turns an approval status string into a Color taken from the application resources. The converter
 * parameter chooses the set of resource keys. "0" selects the background keys and any other value
 * selects the text keys. A null value maps to EquipmentNoColor. Both English and Chinese status
 * strings are matched, and every unmatched string falls back to the awaiting key. Only one-way
 * conversion is supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    public class ApproveStatusColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var BackdroundColor = string.Empty;
            // The parameter must be non-null because ToString is called on it. For example, "1"
            // takes the text-color branch.
            if (parameter.ToString() == "0")
            {
                if (value != null)
                {
                    switch (value.ToString())
                    {
                        // The background branch matches "Awaiting Approval", while the text branch
                        // matches "Awaiting". Unmatched strings in both branches still end on the
                        // awaiting key.
                        case "Awaiting Approval":
                            BackdroundColor = "EquipmentAwaitingBackgroundColor";
                            break;
                        case "待审批":
                            BackdroundColor = "EquipmentAwaitingBackgroundColor";
                            break;
                        case "Approved":
                            BackdroundColor = "EquipmentApprovedBackgroundColor";
                            break;
                        case "审批通过":
                            BackdroundColor = "EquipmentApprovedBackgroundColor";
                            break;
                        case "Rejected":
                            BackdroundColor = "EquipmentRejectedBackgroundColor";
                            break;
                        case "审批未通过":
                            BackdroundColor = "EquipmentRejectedBackgroundColor";
                            break;
                        // Any status not listed, such as an empty string, is shown with the
                        // awaiting background.
                        default:
                            BackdroundColor = "EquipmentAwaitingBackgroundColor";
                            break;
                    }
                }
                else
                    BackdroundColor = "EquipmentNoColor";
            }
            else
            {
                if (value != null)
                {
                    switch (value.ToString())
                    {
                        // For example, "Approved" with parameter "1" gives
                        // EquipmentApprovedTextColor, which is then looked up below.
                        case "Awaiting":
                            BackdroundColor = "EquipmentAwaitingTextColor";
                            break;
                        case "待审批":
                            BackdroundColor = "EquipmentAwaitingTextColor";
                            break;
                        case "Approved":
                            BackdroundColor = "EquipmentApprovedTextColor";
                            break;
                        case "审批通过":
                            BackdroundColor = "EquipmentApprovedTextColor";
                            break;
                        case "Rejected":
                            BackdroundColor = "EquipmentRejectedTextColor";
                            break;
                        case "审批未通过":
                            BackdroundColor = "EquipmentRejectedTextColor";
                            break;
                        default:
                            BackdroundColor = "EquipmentAwaitingTextColor";
                            break;
                    }
                }
                else
                    BackdroundColor = "EquipmentNoColor";
            }

            // If the key is not in the resources, the result is Color.Black. If the key holds
            // something that is not a Color, the cast throws.
            Application.Current.Resources.TryGetValue(BackdroundColor, out var color);
            return color != null ? (Color)color : Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
