/*
 * Joins a tag collection into one display string by appending each tag's Name followed by a space.
 * A non-empty result therefore always ends with a trailing space, and an empty collection gives
 * "".
 */
using Alreto.Revit.FamilyStudio.Models;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace Alreto.Revit.FamilyStudio.Converters
{
    [ValueConversion(typeof(ObservableCollection<FamilyTag>), typeof(string))]
    internal class FamilyTagToStringConverter : IValueConverter
    {
        /// <summary>
        /// Converting from <see cref="ObservableCollection{T}">ObservableCollection</see>
        /// of <see cref="FamilyTag"/> to <see cref="string"/> representation
        /// </summary>
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // The value must be exactly ObservableCollection<FamilyTag>, and a subclass or another
            // list type throws. A null value fails earlier, inside GetType.
            if (value.GetType() != typeof(ObservableCollection<FamilyTag>))
                throw new InvalidOperationException("Invalid target");

            var tags = (ObservableCollection<FamilyTag>)value;

            var tagInfo = new StringBuilder();

            foreach (var tag in tags)
                tagInfo.Append(tag.Name + " ");

            return tagInfo.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
