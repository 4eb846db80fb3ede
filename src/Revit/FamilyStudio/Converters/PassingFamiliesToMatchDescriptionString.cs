/*
 * Picks the singular or plural label for a filter summary from how many bound values are positive
 * ints. One gives "filter:", more than one gives "filters:", and none gives an empty string.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace Alreto.Revit.FamilyStudio.Converters
{
    internal class PassingFamiliesToMatchDescriptionString : IMultiValueConverter
    {
        public object Convert(
            object[] values,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Strings and nulls are dropped by OfType, and zero or negative counts are skipped,
            // e.g. {2, 0, null} counts 1.
            var inputCount = values.OfType<int>()
                                   .ToList()
                                   .Where(x => x > 0)
                                   .Count();

            if (inputCount == 1)
                return "filter:";
            else if (inputCount > 1)
                return "filters:";
            else
                return string.Empty;
        }

        public object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
