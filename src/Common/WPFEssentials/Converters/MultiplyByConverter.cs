/*
 * Multiplies a bound number by the parameter and divides by it again when converting back. Both
 * sides are read through ToString and double.TryParse, and if either fails to parse the result is
 * null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Alreto.Common.WPFEssentials.Converters
{
    internal class MultiplyByConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // TryParse here uses the current culture, so how a parameter like "1.5" is read
                // depends on the decimal separator in effect.
                bool isValueNumber = double.TryParse(value.ToString(), out var number);
                bool isParameterNumber = double.TryParse(parameter.ToString(), out var factor);

                if (isValueNumber & isParameterNumber)
                {
                    // Example: value 4 and parameter "2.5" give 10.0.
                    return number * factor;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isValueNumber = double.TryParse(value.ToString(), out var number);
            bool isParameterNumber = double.TryParse(parameter.ToString(), out var factor);

            if (isValueNumber & isParameterNumber)
            {
                // Example: value 10 and parameter "2.5" give back 4.0.
                return number / factor;
            }
            return null;
        }
    }
}
