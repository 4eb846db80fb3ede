namespace Alreto.Revit.FamilyStudio.Views.Controls.Hardware;

/// <summary>
/// A .NET Framework data type whose members correspond to the render capabilities of the computer.
/// </summary>
public enum RenderingTier
{
    /// <summary>
    /// The rendering tier does not support hardware acceleration. Visual rendering effects are processed by the system CPU.
    /// <para>
    /// RenderingTier.0 is returned when one or more of the following exists:
    /// 1. The 0x80 0000 (29 bit) of the DWORD DisplayMemSize is set.
    /// 2. Microsoft Direct3D does not support the .NET Framework shader model 2.0.
    /// </para>
    /// </summary>
    NoAcceleration = 0,

    /// <summary>
    /// The rendering tier supports partial hardware acceleration of vector graphics.
    /// <para>
    /// RenderingTier.1 is returned when the following condition exists:
    /// If Direct3D supports the .NET Framework shader model 2.0, tier 1 is the designated tier, unless the computer qualifies for tier 2.
    /// </para>
    /// </summary>
    PartialAcceleration = 1,

    /// <summary>
    /// The rendering tier supports hardware acceleration of vector graphics. 
    /// <para>RenderingTier.2 is returned when the following conditions exist: 
    /// 1.	Direct3D supports the .NET Framework shader model 2.0 and has 64 MB or greater of video memory. 
    /// 2.	Direct3D supports the .NET Framework shader model 2.0 and has 128 MB or greater of video memory.
    /// 3.	Direct3D supports the .NET Framework shader model 2.0, but has 0 MB of video memory, which occurs when an external driver is used.
    /// </para>/// </summary>
    FullAcceleration = 2
}
