/*
 * Turns a System.Drawing.Bitmap into a WPF image source through the ToBitmapSource extension, so
 * bindings can show GDI+ bitmaps; it converts one way only.
 */
using Alreto.Common.Utilities.Extensions;

using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;

namespace Alreto.Common.WPFEssentials.Converters
{
    internal class BitmapToImageSourceConverter : IValueConverter
    {
        public object Convert(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // A null or non-Bitmap value gives null, so the target shows no image.
            var bitmap = value as Bitmap;
            return bitmap != null ? bitmap?.ToBitmapSource() : null;
        }

        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            return null;
        }
    }
}
