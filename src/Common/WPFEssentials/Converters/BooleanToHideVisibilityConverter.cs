using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Alreto.Common.WPFEssentials.Converters
{
    /// <summary>
    /// Converter to change a boolean into a visibility
    /// </summary>
    internal sealed class BooleanToHideVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The bool value to evaluate.</param>
        /// <param name="targetType">This parameter is not used.</param>
        /// <param name="parameter">This parameter is not used.</param>
        /// <param name="culture">The CultureInfo object to use for culture-sensitive comparisons.</param>
        /// <returns>
        /// An System.Windows.Visibility.Visible if true otherwose it returns System.Windows.Visibility.Hidden
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Hidden keeps the element's layout space, unlike Collapsed. Values that are not
                // bool give Hidden.
                return value is bool && (bool)value ? Visibility.Visible : Visibility.Hidden;
            }
            catch(Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible maps back to true. Hidden, Collapsed and values that are not Visibility
            // give false.
            return value is Visibility ? (Visibility)value == Visibility.Visible : false;
        }
    }
}
