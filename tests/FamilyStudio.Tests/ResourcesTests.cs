using Alreto.Revit.FamilyStudio.Services.DetailElements;

namespace FamilyStudio.Tests;

public class ResourcesTests
{
    /// <summary>
    /// The message comes from Properties/Resources.resx, so a library name for a blank folder
    /// fails with it only while the .resx is embedded under the name Resources.Designer.cs reads.
    /// </summary>
    [Fact]
    public void BlankViewFolderIsRefusedWithTheMessageFromTheResources()
    {
        var error = Assert.Throws<ArgumentException>(() => ImageStorageAccess.GetFullValidName(" "));
        Assert.StartsWith("Input cannot be null or whitespace.", error.Message);
    }
}
