using Alreto.Revit.FamilyStudio.ViewModels;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Alreto.Revit.FamilyStudio.Converters
{
    /// <summary>
    /// Visible only while a search found families, so their count shows.
    /// </summary>
    internal class XNumberOfFamiliesFoundToVisibilityConverter : SearchInfoModesToVisibilityConverter, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertSearchModeToVisible(value, FilterationInfoModes.XNumberOfFamiliesFound);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
