/*
 * Shows the text of an enum value's Description attribute, falling back to the value's name when
 * the attribute is absent.
 */
using Alreto.Revit.FamilyStudio.Models.Enum;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace Alreto.Revit.FamilyStudio.Helpers.DetailElements
{
    /// <summary>
    /// Converter class for showing the Description attribute text of an enum value
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumValue = value as Enum;

            if (enumValue == null)
            {
                // For non-enum input, strings pass through unchanged and anything else, including
                // null, becomes empty.
                return value is string ? value.ToString() : string.Empty;
            }

            // This looks up the field named by ToString. A flags combination such as "A, B" or an
            // undefined numeric value has no such field, so the name is returned.
            var fieldInfo = enumValue.GetType().GetField(enumValue.ToString());

            if (fieldInfo == null)
            {
                return enumValue.ToString();
            }

            var descriptionAttribute =
                (DescriptionAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute));

            // A member marked [Description("Wall tag")] shows "Wall tag", while an unmarked member
            // shows its own name.
            return descriptionAttribute == null ? enumValue.ToString() : descriptionAttribute.Description;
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
