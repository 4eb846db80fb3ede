/*
 * Binding converter that returns true when the bound value equals the converter parameter,
 * compared through IComparable. A string parameter is first parsed into the value's numeric type
 * with invariant culture, so a XAML literal such as "5" can be compared with an int.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Alreto.Common.WPFEssentials.Converters
{
    internal class EqualToConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing value or parameter counts as not equal rather than as an error.
            if (value == null || parameter == null)
                return false;

            // Try to convert parameter to the type of value
            IComparable parsedParameter = null;
            if (parameter is string strParam)
            {
                // A string parameter is always sent through ParseToSameType; it is parsed for int,
                // double, float or decimal values, and any other value type raises
                // ArgumentException.
                parsedParameter = ParseToSameType(value, parameter);
            }

            // Compare as IComparable if possible
            if (value is IComparable comparableValue && (parsedParameter is IComparable || parameter is IComparable))
            {
                // Example: value 3 (int) with parameter "3" parses to int 3, CompareTo returns 0
                // and the result is true; a non-string parameter is compared as given.
                return comparableValue.CompareTo(parsedParameter ?? (IComparable)parameter) == 0;
            }

            throw new ArgumentException("Both value and parameter must be of comparable types.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private IComparable ParseToSameType(object value, object parameter)
        {
            // Types are matched exactly, so a boxed long or short value falls through to the
            // exception.
            Type type = value.GetType();
            if (type == typeof(int))
            {
                return int.Parse(parameter.ToString(), CultureInfo.InvariantCulture);
            }
            else if (type == typeof(double))
            {
                return double.Parse(parameter.ToString(), CultureInfo.InvariantCulture);
            }
            else if (type == typeof(float))
            {
                return float.Parse(parameter.ToString(), CultureInfo.InvariantCulture);
            }
            else if (type == typeof(decimal))
            {
                return decimal.Parse(parameter.ToString(), CultureInfo.InvariantCulture);
            }
            throw new ArgumentException("Value and parameter must be of the same comparable type.");
        }
    }
}
