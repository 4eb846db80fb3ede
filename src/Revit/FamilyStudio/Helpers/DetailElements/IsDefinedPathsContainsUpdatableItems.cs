using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Alreto.Revit.FamilyStudio.Helpers.DetailElements
{
    /// <summary>
    /// Converter class that tells whether any of the defined paths is out of date
    /// </summary>
    [ValueConversion(typeof(ObservableCollection<DirectoryPathViewModel>), typeof(bool))]
    public class IsDefinedPathsContainsUpdatableItems : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only an ObservableCollection is accepted; null or any other collection type gives
            // false.
            var paths = value as ObservableCollection<DirectoryPathViewModel>;

            // True as soon as one path is OutOfDate; an empty collection gives false.
            return paths != null && paths.Any(x => x.DatabaseRelevantStatus == DatabaseRelevantStatus.OutOfDate);
        }

        /// <summary>
        /// Conversion back is not supported
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
