using Alreto.Revit.FamilyStudio.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Alreto.Revit.FamilyStudio.Converters
{
    /// <summary>
    /// A converter for converting an observable collection of family types to an observable collection of their names, expanded by the "All" value
    /// </summary>
    internal class FamilySymbolsToStringsConverter : IValueConverter
    {
        /// <summary>
        /// Converting from <see cref="ObservableCollection{T}">ObservableCollection</see>
        /// of <see cref="FamilySymbolViewModel"/> to <see cref="ObservableCollection{T}"/> of <see cref="string"/> representations of "Names"
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ObservableCollection already implements IEnumerable, so the first check covers both.
            if (value is IEnumerable<FamilySymbolViewModel> || value is ObservableCollection<FamilySymbolViewModel>)
            {
                var types = value as IEnumerable<FamilySymbolViewModel>;

                // "All" always stays first so the list offers an all-types choice before the type
                // names.
                var result = new List<string>() { @"All" };
                // Names come in the source order, unsorted, and duplicates are kept.
                result.AddRange(types.Select(vm => vm.Name));

                return result;
            }

            // Any other input, including null, gives an empty list holding no "All" entry.
            return new List<string>();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
