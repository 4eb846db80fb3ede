/*
 * Maps either a bool expanded flag or a DetailsViewModes value to a WPF Visibility for binding. A
 * bool true, or any mode other than Closed, gives Visible, and a bool false or the Closed mode
 * gives Collapsed. Null or any other type throws rather than falling back to a default.
 */
using Alreto.Revit.FamilyStudio.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Alreto.Revit.FamilyStudio.Converters
{
    [ValueConversion(typeof(DetailsViewModes), typeof(Visibility))]
    [ValueConversion(typeof(bool), typeof(Visibility))]
    internal class BorderDetailToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value skips both branches and reaches the throw at the end.
            if (value != null)
                if (value is bool isExpanded)
                    return isExpanded
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                else
                {
                    // This is an exact type check, so a boxed int or an enum of another type
                    // throws here.
                    if (value.GetType() != typeof(DetailsViewModes))
                        throw new InvalidOperationException("The target must be a visibility mode");

                    var detailsViewMode = (DetailsViewModes)value;

                    return detailsViewMode == DetailsViewModes.Closed
                        ? Visibility.Collapsed
                        : Visibility.Visible;
                }

            throw new InvalidOperationException("The value to convert visibility is null");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
