using Alreto.Revit.FamilyStudio.ViewModels;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Alreto.Revit.FamilyStudio.Converters
{
    /// <summary>
    /// Visible only while a search found no family.
    /// </summary>
    internal class NoMatchingFamiliesToVisibilityConverter : SearchInfoModesToVisibilityConverter, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertSearchModeToVisible(value, FilterationInfoModes.NoMatchingFamilies);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
