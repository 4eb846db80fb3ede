/*
 * Maps a bool to a DataGrid selection mode, so a flag can switch a grid between multi-row and
 * single-row selection.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Alreto.Common.WPFEssentials.Converters
{
    internal class BooleanToDataGridSelectionType : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Only a boxed true gives Extended. False, null or a non-bool value gives Single.
                return (value is bool && (bool)value)
                       ? DataGridSelectionMode.Extended
                       : DataGridSelectionMode.Single;
            }
            catch(Exception e)
            {
                Console.WriteLine(e);
                return DataGridSelectionMode.Single;
            }
        }

        /// <summary>
        /// Throws on write-back, so use this converter only in one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
