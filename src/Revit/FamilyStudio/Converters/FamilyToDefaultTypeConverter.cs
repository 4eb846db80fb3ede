/*
 * Produces the label for a family's current type. A DetailElementModel shows its own Name, and a
 * FamilyViewModel shows the name of its first selected FamilyType. Every other case, including
 * null, a missing Property or an empty type list, yields the literal "empty".
 */
using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.ViewModels;
using System;
using System.Linq;
using System.Windows.Data;

namespace Alreto.Revit.FamilyStudio.Converters
{
    internal class FamilyToDefaultTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
                if (value is DetailElementModel elementModel) return elementModel.Name;
                else if (value is FamilyViewModel family)
                {
                    var familyTypes = family.Property?.FamilyTypes;

                    if (familyTypes == null || !familyTypes.Any())
                        return "empty";

                    // When several types have IsSelected set, only the first in collection order
                    // is shown. When none is flagged, the result falls through to "empty".
                    var selectedType = familyTypes.FirstOrDefault(ft => ft.IsSelected);

                    if (selectedType != null)
                        return selectedType.Name;

                    return "empty";
                }
                else
                {
                    return "empty";
                }
            return "empty";
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
