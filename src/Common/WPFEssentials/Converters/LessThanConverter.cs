/*
 * Returns true when the bound value sorts before the parameter, using IComparable with no parsing
 * of a string parameter; null on either side yields false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Alreto.Common.WPFEssentials.Converters
{
    internal class LessThanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;

            if (value is IComparable comparableValue && parameter is IComparable comparableParameter)
            {
                // Example: value 3 with parameter 5 (both int) gives a negative CompareTo and
                // true; value 3 with the string "5" reaches Int32.CompareTo, which throws
                // ArgumentException.
                return comparableValue.CompareTo(comparableParameter) < 0;
            }

            throw new ArgumentException("Both value and parameter must be of comparable types.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
