/*
 * Maps a bound string to Visible when it has at least one non-whitespace character, and to
 * Collapsed otherwise, including for null and for non-string values. The exception handler writes
 * the exception to the console and rethrows it.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Alreto.Common.WPFEssentials.Converters
{
    internal class IsEmptyStringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                switch (value)
                {
                    case string stringValue:
                        // IsNullOrWhiteSpace alone also covers null and empty, so both "" and " "
                        // collapse.
                        return string.IsNullOrEmpty(stringValue) || string.IsNullOrWhiteSpace(stringValue)
                            ? Visibility.Collapsed
                            : Visibility.Visible;

                    default:
                        return Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back gives a bool that is true only for Visibility.Visible, not a string.
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }
}
