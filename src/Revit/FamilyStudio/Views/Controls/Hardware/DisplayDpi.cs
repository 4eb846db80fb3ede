using System;


namespace Alreto.Revit.FamilyStudio.Views.Controls.Hardware
{
    /// <summary>
    /// DPI for a screen
    /// </summary>
    public struct DisplayDpi
    {
        /// <summary>
        /// 96 DPI is scale 1.0. Example: scale 1.25 gives 120 and 1.5 gives 144. A midpoint such as
        /// 120.5 rounds up to 121.
        /// </summary>
        public DisplayDpi(double dpiScaleX, double dpiScaleY)
        {
            DpiScaleX = dpiScaleX;
            DpiScaleY = dpiScaleY;
            DpiX = (int)Math.Round(96 * dpiScaleX, MidpointRounding.AwayFromZero);
            DpiY = (int)Math.Round(96 * dpiScaleY, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Inverse of the scale constructor: 144 DPI gives a scale of 1.5.
        /// </summary>
        public DisplayDpi(int dpiX, int dpiY)
        {
            DpiX = dpiX;
            DpiY = dpiY;
            DpiScaleX = dpiX / 96d;
            DpiScaleY = dpiY / 96d;
        }

        /// <summary>
        /// Horizontal DPI for the screen
        /// </summary>
        public int DpiX { get; }

        /// <summary>
        /// Vertical DPI for the screen
        /// </summary>
        public int DpiY { get; }

        /// <summary>
        /// Scale in X dimension to 96 DPI
        /// </summary>
        public double DpiScaleX { get; }

        /// <summary>
        /// Scale in Y dimension to 96 DPI
        /// </summary>
        public double DpiScaleY { get; }
    }
}
