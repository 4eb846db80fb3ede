/*
 * Multi-binding converter that subtracts the second double from the first and wraps the difference
 * as a pixel GridLength; any other input yields null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Alreto.Common.WPFEssentials.Converters
{
    internal class GridLengthSubtractionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Example: 300 and 120 give GridLength(180); fewer than two values, or a value that is
            // not a double, returns null.
            if (values.Length > 1 && values[0] is double a && values[1] is double b)
            {
                return new GridLength(a - b);
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
