/*
 * Returns a new collection of families sorted by Element.Type, with ties kept in Name order. Any
 * other input yields null.
 */
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace Alreto.Revit.FamilyStudio.Converters
{
    internal class FilteredFamilySorter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is ObservableCollection<FamilyViewModel> families)) return null;

            families = new ObservableCollection<FamilyViewModel>(families.OrderBy(f => f.Name).ToList());

            // OrderBy is stable, so this pass keeps the earlier Name order inside each Type group,
            // e.g. same-type families B then A come out as A, B.
            families = new ObservableCollection<FamilyViewModel>(families.OrderBy(f => f.Element.Type).ToList());

            return families;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
