using System.Runtime.InteropServices;

namespace Alreto.Common.Utilities.CommonServices.License
{
    /// <summary>
    /// Answers licence questions through the QLM native library (QLMInterface). When the library
    /// can't be loaded or fails, the product is not licensed.
    /// </summary>
    public class QLMLicenseService : ILicenseService
    {
        private bool _licensed;

        public bool IsDemoMode() => _licensed && QLMInterface.s_qlm.b_demo == 1;

        public bool IsLicensed(string productName, string productFullName, string platform, string version, int majorVersion, int minorVersion)
        {
            QLMInterface.s_qlm.ac_product = productName;
            QLMInterface.s_qlm.ac_producFull = productFullName;
            QLMInterface.s_qlm.ac_platofrm = platform;
            QLMInterface.s_qlm.ac_version = version;
            QLMInterface.s_qlm.j_productVersionMajor = majorVersion;
            QLMInterface.s_qlm.j_productVersionMinor = minorVersion;

            _licensed = CallNative(QLMInterface.j_init) == 0;
            return _licensed;
        }

        public bool IsDeactivated() => !_licensed;

        /// <summary>
        /// Opens the native licence window; the product is licensed afterwards only when the
        /// licence it manages passes a new check.
        /// </summary>
        public bool ShowLicenseInquiryWindow()
        {
            QLMInterface.s_qlm.b_ui = 1;
            _licensed = CallNative(QLMInterface.j_manage) == 0 && CallNative(QLMInterface.j_init) == 0;
            return _licensed;
        }

        public void ShowAbout(string pluginTitle, string copyRightYear)
        {
            CallNative(() => { QLMInterface.v_about(pluginTitle, copyRightYear); return 0; });
        }

        public bool VersionSupported(int versionNumber) => true;

        public string GetLicensedTo() => _licensed ? QLMInterface.s_qlm.ac_licensee : string.Empty;

        public string GetLicenseType() => _licensed ? QLMInterface.s_qlm.ac_type : string.Empty;

        public string GetExpiryDate() => _licensed ? QLMInterface.s_qlm.ac_expDate : string.Empty;

        public string GetMaintenanceExpiryDate() => _licensed ? QLMInterface.s_qlm.ac_maintExpDate : string.Empty;

        private static int CallNative(Func<int> call)
        {
            try
            {
                return call();
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is BadImageFormatException || e is MarshalDirectiveException)
            {
                return -1;
            }
        }
    }
}
