namespace Alreto.Common.Utilities.CommonServices.License
{
    /// <summary>
    /// Family Studio's licence service: the shared licence service, limited to the Revit versions
    /// whose API the add-in is written against (the int-based ElementId and ForgeTypeId).
    /// </summary>
    public class QLMFamilyStudioLicenseService : ILicenseService
    {
        private const int FirstSupportedVersion = 2022;
        private const int LastSupportedVersion = 2025;
        private readonly ILicenseService _licenseService;

        public QLMFamilyStudioLicenseService(ILicenseService licenseService)
        {
            _licenseService = licenseService;
        }

        public bool IsDemoMode() => _licenseService.IsDemoMode();

        public bool IsLicensed(string productName, string productFullName, string platform, string version, int majorVersion, int minorVersion) =>
            _licenseService.IsLicensed(productName, productFullName, platform, version, majorVersion, minorVersion);

        public bool IsDeactivated() => _licenseService.IsDeactivated();

        public bool ShowLicenseInquiryWindow() => _licenseService.ShowLicenseInquiryWindow();

        public void ShowAbout(string pluginTitle, string copyRightYear) => _licenseService.ShowAbout(pluginTitle, copyRightYear);

        public bool VersionSupported(int versionNumber) =>
            versionNumber >= FirstSupportedVersion && versionNumber <= LastSupportedVersion && _licenseService.VersionSupported(versionNumber);

        public string GetLicensedTo() => _licenseService.GetLicensedTo();

        public string GetLicenseType() => _licenseService.GetLicenseType();

        public string GetExpiryDate() => _licenseService.GetExpiryDate();

        public string GetMaintenanceExpiryDate() => _licenseService.GetMaintenanceExpiryDate();
    }
}
