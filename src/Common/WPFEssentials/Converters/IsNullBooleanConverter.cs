/*
 * Returns true when the bound value is null. Converting back yields null for true and a fresh
 * placeholder object for anything else, so the reverse of false is some non-null value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Alreto.Common.WPFEssentials.Converters
{
    internal class IsNullBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool && (bool)value)
            {
                return null;
            }
            else
            {
                return new object();
            }
        }
    }
}
