using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Alreto.Common.WPFEssentials.Converters
{
    /// <summary>
    /// This converter can be used to translate boolean values into Visibility type values.
    /// </summary>
    internal class BooleanToVisibilityConverter : IValueConverter
    {
        #region Methods

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The boolean value to convert.</param>
        /// <param name="targetType">This parameter is not used.</param>
        /// <param name="parameter">This parameter is not used.</param>
        /// <param name="culture">The CultureInfo object to use for culture-sensitive comparisons.</param>
        /// <returns>
        /// Returns System.Windows.Visibility.Visible if the value is true, otherwise System.Windows.Visibility.Collapsed.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Holds true only for a boxed true. null and values that are not bool give
                // Collapsed, which frees the layout space, unlike Hidden.
                var isTrue = value is bool aBool && aBool;
                return (value is bool && isTrue)
                  ? Visibility.Visible
                  : Visibility.Collapsed;
            }
            catch(Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Converts a Visibility back into a boolean.
        /// Returns true only for System.Windows.Visibility.Visible.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is Visibility visibility ? visibility == Visibility.Visible : false;

        #endregion
    }
}
