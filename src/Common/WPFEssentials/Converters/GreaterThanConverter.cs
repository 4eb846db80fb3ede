/*
 * Returns true when the bound value is greater than the parameter. A string parameter is read as a
 * double, so the bound value needs to be a double for the built-in CompareTo to accept the parsed
 * number.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Alreto.Common.WPFEssentials.Converters
{
    internal class GreaterThanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;

            IComparable parsedParameter = null;
            if (parameter is string strParam)
            {
                // TryParse uses the current culture and leaves d at 0 when parsing fails, so an
                // unparsable string compares as 0.
                double.TryParse(strParam, out var d);
                parsedParameter = d;
            }

            if (value is IComparable comparableValue && (parsedParameter is IComparable || parameter is IComparable))
            {
                // Example: value 2.5 with parameter "1" gives 2.5.CompareTo(1.0) > 0, so the
                // result is true.
                return comparableValue.CompareTo(parsedParameter ?? (IComparable)parameter) > 0;
            }

            throw new ArgumentException("Both value and parameter must be of comparable types.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
