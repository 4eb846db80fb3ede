using System.Windows.Media;

namespace Alreto.Revit.FamilyStudio.Views.Controls.Hardware
{
    /// <summary>
    /// Can be used to check the capabilities of the hardware to support
    /// some set of hardware acceleration
    /// </summary>
    public static class HardwareAcceleration
    {
        /// <summary>
        /// WPF keeps the rendering tier in the high word of RenderCapability.Tier. Example:
        /// 0x00020000 &gt;&gt; 16 = 2, so any tier numbered 2 or lower counts as supported.
        /// </summary>
        public static bool IsSupported(RenderingTier tier)
        {
            int renderCapabilityTier = RenderCapability.Tier >> 16;
            return (int)tier <= renderCapabilityTier;
        }
    }
}
