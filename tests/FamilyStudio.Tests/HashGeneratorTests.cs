/*
 * Pins HashGenerator.FromString to a fixed value for a fixed text in every run, and checks that
 * DirectoryPath objects hash by their field values: equal folders hash alike and a different
 * Location changes the hash.
 */
using Alreto.Revit.FamilyStudio.Helpers;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence;

namespace FamilyStudio.Tests;

public class HashGeneratorTests
{
    [Fact]
    public void DocumentKeyIsTheSameInEveryRun()
    {
        // Computed once (32-bit FNV-1a of the UTF-8 text); saved view libraries are keyed by it.
        Assert.Equal(-1879642584, HashGenerator.FromString("Project1" + @"C:\Projects\Project1.rvt"));
    }

    [Fact]
    public void ObjectsHashByContent()
    {
        DirectoryPath Folder(string location) =>
            new(ItemModeTypeEnum.View) { Directory = @"C:\Lib", Location = location };

        Assert.Equal(HashGenerator.FromString(Folder("Office")), HashGenerator.FromString(Folder("Office")));
        Assert.NotEqual(HashGenerator.FromString(Folder("Office")), HashGenerator.FromString(Folder("Home")));
    }
}
