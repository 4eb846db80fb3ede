/*
 * Maps a bool to a ListBox-style SelectionMode and back, so a flag can switch between multi-item
 * and single-item selection in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Alreto.Common.WPFEssentials.Converters
{
    /// <summary>
    /// Declares bool to SelectionMode for designers and tools; the conversion itself does not
    /// depend on it.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(SelectionMode))]
    internal class BooleanToSelectionMode : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Only a boxed true gives Extended. Anything else gives Single.
                return value is bool && (bool)value
                ? SelectionMode.Extended
                : SelectionMode.Single;
            }
            catch(Exception e)
            {
                Console.WriteLine(e);
                return SelectionMode.Single;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Only Extended maps back to true; Single, Multiple or a non-SelectionMode value
                // give false.
                return value is SelectionMode && (SelectionMode)value == SelectionMode.Extended;
            }
            catch(Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }
    }
}
