/*
 * Runs QLMFamilyStudioLicenseService over a new QLMLicenseService in the test process and checks
 * its answers. It reports no licence and no demo mode, reports itself deactivated, shows no
 * inquiry window and gives an empty licensee. It accepts Revit 2024 and refuses 2021 and 2026.
 */
using Alreto.Common.Utilities.CommonServices.License;

namespace FamilyStudio.Tests;

public class LicenseTests
{
    [Fact]
    public void WithoutTheNativeLicenceLibraryTheProductIsNotLicensedNorDemo()
    {
        ILicenseService license = new QLMFamilyStudioLicenseService(new QLMLicenseService());

        Assert.False(license.IsLicensed("FamilyStudio", "Alreto Family and View Studio", "Revit", "2024", 1, 0));
        Assert.False(license.IsDemoMode());
        Assert.True(license.IsDeactivated());
        Assert.False(license.ShowLicenseInquiryWindow());
        Assert.Equal(string.Empty, license.GetLicensedTo());
    }

    [Fact]
    public void OnlyTheRevitVersionsOfTheAddInsApiAreSupported()
    {
        ILicenseService license = new QLMFamilyStudioLicenseService(new QLMLicenseService());

        Assert.True(license.VersionSupported(2024));
        Assert.False(license.VersionSupported(2021));
        Assert.False(license.VersionSupported(2026));
    }
}
