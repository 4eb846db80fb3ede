/*
 * Checks how DirectoryPathViewModel decides whether a library folder's stored hashes are current.
 * It compares ActualFamilyNamesAndDateHashes, read from the files on disk, with
 * FamilyNamesAndDateHashes saved on the DirectoryPath. A row computes its status when built and
 * again on RefreshDatabaseRelevantStatus. So each test stores the hashes, builds a row, moves a
 * file's write time and refreshes.
 */
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.ViewModels;
using Serilog.Core;

namespace FamilyStudio.Tests;

public class LibraryFolderTests
{
    [Fact]
    public void StoredFolderHashesMatchUntilAFamilyFileChanges()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        try
        {
            File.WriteAllText(Path.Combine(folder.FullName, "Door.rfa"), "");
            // Chair sits in a subfolder, so the row going out of date when it changes shows that
            // subfolders are hashed too.
            var chair = Path.Combine(folder.CreateSubdirectory("Seating").FullName, "Chair.rfa");
            File.WriteAllText(chair, "");
            var path = new DirectoryPath(ItemModeTypeEnum.Family) { Directory = folder.FullName, Location = "Office" };

            var row = new DirectoryPathViewModel(path, Logger.None);
            // No hashes are stored yet, so a new folder starts out of date.
            Assert.Equal(DatabaseRelevantStatus.OutOfDate, row.DatabaseRelevantStatus);

            // What ActiveDirectoriesViewModel stores once the folder is scanned into the library.
            path.FamilyNamesAndDateHashes = row.ActualFamilyNamesAndDateHashes;
            // A fresh row reads the stored hashes; the first row's status was computed before they
            // were set.
            Assert.Equal(DatabaseRelevantStatus.UpToDate, new DirectoryPathViewModel(path, Logger.None).DatabaseRelevantStatus);

            // Only the write time moves, by one minute; the names and contents stay the same.
            File.SetLastWriteTimeUtc(chair, File.GetLastWriteTimeUtc(chair).AddMinutes(1));
            // The status is rechecked only by this call.
            row.RefreshDatabaseRelevantStatus();
            Assert.Equal(DatabaseRelevantStatus.OutOfDate, row.DatabaseRelevantStatus);
        }
        finally
        {
            // Delete(true) also removes the subfolder and both files.
            folder.Delete(true);
        }
    }

    [Fact]
    public void AnUpdatedViewFolderIsUpToDateUntilAProjectFileChanges()
    {
        // A view folder's status follows its .rvt files, as the time change on House.rvt below
        // shows.
        var house = Path.Combine(RevitSession.NewFolder("views"), "House.rvt");
        File.WriteAllText(house, "");
        var path = new DirectoryPath(ItemModeTypeEnum.View) { Directory = Path.GetDirectoryName(house), Location = "Office" };

        // What ActiveDirectoriesViewModel stores once the row's Update has read the folder's views.
        path.FamilyNamesAndDateHashes = new DirectoryPathViewModel(path, Logger.None).ActualFamilyNamesAndDateHashes;
        // A second row, built after the hashes are stored, starts up to date.
        var row = new DirectoryPathViewModel(path, Logger.None);
        Assert.Equal(DatabaseRelevantStatus.UpToDate, row.DatabaseRelevantStatus);

        File.SetLastWriteTimeUtc(house, File.GetLastWriteTimeUtc(house).AddMinutes(1));
        row.RefreshDatabaseRelevantStatus();
        Assert.Equal(DatabaseRelevantStatus.OutOfDate, row.DatabaseRelevantStatus);
    }
}
