/*
 * Returns true when the bound value is not null. Converting back turns true into a new placeholder
 * object and anything else into null, the mirror image of IsNullBooleanConverter.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Alreto.Common.WPFEssentials.Converters
{
    internal class NotNullBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool && (bool)value)
            {
                return new object();
            }
            else
            {
                return null;
            }
        }
    }
}
