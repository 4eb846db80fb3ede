using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Alreto.Common.WPFEssentials.Converters
{
    /// <summary>
    /// AND Converter can be used to AND boolean values and output the results of the AND as a boolean.
    /// Examples: (true, false) = false,
    ///           (true, true) = true,
    ///           (false, false) = false
    ///           
    /// Example of Binding: 
    ///                  Visibility="{Binding Converter={StaticResource AndConverter},
    ///                                      ConverterParameter={}, 
    ///                                      Path=IsEnabled, 
    ///                                      RelativeSource={RelativeSource AncestorType={x:Type Window}}}"
    /// </summary>
    internal class AndConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="values">The booleans to evaluate.</param>
        /// <param name="targetType">This parameter is not used.</param>
        /// <param name="parameter">This parameter is not used.</param>
        /// <param name="culture">The CultureInfo object to use for culture-sensitive comparisons.</param>
        /// <returns>
        /// A boolean indicating the results of the AND calculation
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not bool, including unset binding values, are skipped rather than
            // treated as false. An empty array, or one with no bools, gives true.
            return values.OfType<bool>().All(b => b);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Serves only one-way bindings.
            return null;
        }

    }
}
