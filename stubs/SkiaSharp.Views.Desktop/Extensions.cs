// Stand-in for SkiaSharp.Views.Desktop.Common, written for this project from the add-in's calls; not the original library.
// The add-in uses only SKBitmap.ToBitmap() (FamilyManager.ConvertToBitmap: SKBitmap.Decode(path) then ToBitmap()).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SkiaSharp.Views.Desktop
{
    public static class Extensions
    {
        /// <summary>
        /// Copies the bitmap's pixels into a new 32-bit ARGB System.Drawing.Bitmap of the same size
        /// (non-premultiplied BGRA in memory, the layout of Format32bppArgb).
        /// </summary>
        public static Bitmap ToBitmap(this SKBitmap skiaBitmap)
        {
            if (skiaBitmap == null)
                throw new ArgumentNullException(nameof(skiaBitmap));
            if (skiaBitmap.Width <= 0 || skiaBitmap.Height <= 0)
                throw new ArgumentException("The bitmap has no pixels.", nameof(skiaBitmap));

            using (var pixmap = skiaBitmap.PeekPixels())
            {
                if (pixmap == null)
                    return ViaPng(SKImage.FromBitmap(skiaBitmap));
                return FromPixmap(pixmap);
            }
        }

        /// <summary>Copies the image's pixels into a new 32-bit ARGB System.Drawing.Bitmap.</summary>
        public static Bitmap ToBitmap(this SKImage skiaImage)
        {
            if (skiaImage == null)
                throw new ArgumentNullException(nameof(skiaImage));
            using (var pixmap = skiaImage.PeekPixels())
            {
                if (pixmap == null)
                    return ViaPng(skiaImage);
                return FromPixmap(pixmap);
            }
        }

        private static Bitmap FromPixmap(SKPixmap pixmap)
        {
            var width = pixmap.Width;
            var height = pixmap.Height;
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            bool copied;
            try
            {
                var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
                copied = pixmap.ReadPixels(info, data.Scan0, data.Stride, 0, 0);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            if (!copied)
            {
                bitmap.Dispose();
                throw new InvalidOperationException($"The pixels of color type {pixmap.ColorType} could not be converted.");
            }
            return bitmap;
        }

        // Fallback for images whose pixels cannot be read directly (e.g. GPU-backed): encode to PNG and decode.
        private static Bitmap ViaPng(SKImage image)
        {
            using (image)
            using (var png = image.Encode(SKEncodedImageFormat.Png, 100))
            using (var stream = new MemoryStream(png.ToArray()))
            using (var decoded = new Bitmap(stream))
            {
                // Copy, so the result does not depend on the stream staying open.
                return new Bitmap(decoded);
            }
        }
    }
}
