/*
 * Two XAML converters that turn an enum value into the helper's list of values with descriptions.
 * The single-value converter returns the whole list, optionally using a dictionary of custom
 * descriptions from the parameter. The multi-value converter looks up the bound value itself in
 * that list. Both return themselves from ProvideValue so they can be written inline as markup
 * extensions, and neither converts back.
 */
using Alreto.Common.WPFEssentials.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace Alreto.Common.WPFEssentials.Converters
{
    internal class EnumToCollectionConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        { 
            // The enum type is taken from the bound value, so any member yields the full list; a
            // parameter that is not a Dictionary<Enum, string> becomes null through the as cast.
            return parameter == null ?
               VisualEnumHelper.GetAllValuesAndDescriptions(value.GetType()) :
               VisualEnumHelper.GetAllValuesAndDescriptions(value.GetType(), parameter as Dictionary<Enum, string>);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    internal class DictionaryEnumToCollectionConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] is the current enum value and values[1] the description dictionary; the
            // match's Value is returned, which is the enum value itself, or null when the list has
            // no match.
            var enumCollectionSource = VisualEnumHelper.GetAllValuesAndDescriptions(values[0].GetType(), values[1] as Dictionary<Enum, string>);
            
            return enumCollectionSource.FirstOrDefault(val => val.Value.Equals(values[0]))?.Value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
