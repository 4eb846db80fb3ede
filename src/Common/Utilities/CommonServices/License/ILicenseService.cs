/*
 * Contract for checking license state, showing the license inquiry and about windows, and reading
 * the licensee, license type and expiry details as strings.
 */
namespace Alreto.Common.Utilities.CommonServices.License
{
    public interface ILicenseService
    {
        bool IsDemoMode();

        /// <summary>
        /// The version is passed both as text and as separate major and minor numbers.
        /// </summary>
        bool IsLicensed(string productName,
            string productFullName,
            string platform,
            string version,
            int majorVersion,
            int minorVersion);

        bool IsDeactivated();

        bool ShowLicenseInquiryWindow();

        void ShowAbout(string pluginTitle, string copyRightYear);

        bool VersionSupported(int versionNumber);

        string GetLicensedTo();

        string GetLicenseType();

        string GetExpiryDate();

        string GetMaintenanceExpiryDate();
    }
}
