using Alreto.Revit.FamilyStudio.ViewModels;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Alreto.Revit.FamilyStudio.Converters
{
    /// <summary>
    /// Visible only while some family matched a filter, so the filter chips show.
    /// </summary>
    internal class FiltersBatchToVisibilityConverter : SearchInfoModesToVisibilityConverter, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertSearchModeToVisible(value, FilterationInfoModes.FiltersBatch);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
