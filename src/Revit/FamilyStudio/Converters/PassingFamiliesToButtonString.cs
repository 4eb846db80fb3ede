/*
 * Chooses a button prompt from how many bound values are positive ints. Values that are not ints
 * are ignored.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace Alreto.Revit.FamilyStudio.Converters
{
    internal class PassingFamiliesToButtonString : IMultiValueConverter
    {
        public object Convert(
            object[] values,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // OfType drops non-int values and the filter drops zero or negative counts, e.g. {3,
            // 0, "x", 5} gives 2 and so "Click either button". No positive count gives an empty
            // string.
            var inputCount = values.OfType<int>()
                                   .ToList()
                                   .Where(count => count > 0)
                                   .Count();

            if (inputCount == 2)
                return "Click either button";
            else if (inputCount == 1)
                return "Click the button";
            else if (inputCount > 2)
                return "Click any button";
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
