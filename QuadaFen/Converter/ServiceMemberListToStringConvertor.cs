/*
 * Builds a single display string from a list of ServiceMember objects, writing each member as
 * Name[Department] with ", " between members. A null value gives an empty string. Only one-way
 * conversion is supported.
 */
using QuadaFen.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace QuadaFen.Converter
{
    class ServiceMemberListToStringConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast comes before the null check. A null value passes the cast, but any value
            // that is not a List<ServiceMember> throws InvalidCastException.
            var o = (List<ServiceMember>)value;
            var user = string.Empty;
            if (value != null)
            {
                int count = 0;
                foreach (var serviceMember in o)
                {
                    // For example, members A in Sales and B in IT give "A[Sales], B[IT]". A null
                    // name or department shows as nothing inside the format.
                    user += string.Format("{0}[{1}]", serviceMember.Name, serviceMember.Department);
                    count++;
                    // The separator is added only while members remain, so the string has no
                    // trailing ", ". An empty list gives an empty string.
                    if (o.Count > count)
                        user += ", ";
                }
            }
            return user;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
