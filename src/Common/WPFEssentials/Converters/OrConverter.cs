/*
 * Multi-binding converter that returns true if any bound value is a boolean true. Values that are
 * not bool, such as null or DependencyProperty.UnsetValue, are ignored, so an empty or all-false
 * set yields false.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace Alreto.Common.WPFEssentials.Converters
{
    internal class OrConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var boolValues = values.OfType<bool>();
            return boolValues.Any(b => b);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
