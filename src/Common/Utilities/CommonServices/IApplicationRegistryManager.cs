namespace Alreto.Common.Utilities.CommonServices
{
  // Defines the actions that this class performs
  // These are registration related outside of a WiX installer setup context
  // There is an add/remove registration setup that users like to see in the Control Panel and since our WiX setup is missing that,
  // we patch it in so the software appears as installed
  /// <summary>
  /// Defines the rules applied to application registration services.
  /// </summary>
  internal interface IApplicationRegistryManager
  {
    /// <summary>
    /// Registers this Alreto product in the autodesk MSI structure natively. This opens a page in the Add/remove software/programs page so
    /// our product is described well
    /// </summary>
    void RegisterApplicationInAddOrRemovePrograms();

    /// <summary>
    /// Registers the product in the highest level of Software, when you go to Software in the registry the product should be found there.
    /// </summary>
    void RegisterApplicationAsASoftwareInRegKey();

    /// <summary>
    /// UnRegisters the product in the highest level of Software, when you go to Software in the registry the product should not be found there.
    /// </summary>
    void UnRegisterApplicationAsASoftwareInRegKey();

    /// <summary>
    /// UnRegisters the Application from Autodesk MSI Add Remove Source as well. Now we no longer exist at any location in that tool
    /// </summary>
    void UnRegisterApplicationInAddOrRemovePrograms();
  }
}
