using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Alreto.Revit.FamilyStudio.Services.DetailElements;
using Alreto.Revit.FamilyStudio.Services.StorageManager;
using Alreto.Revit.FamilyStudio.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Serilog.Core;
using FamilyLists = System.ValueTuple<System.Collections.Generic.List<Alreto.Revit.FamilyStudio.Abstract.IFamily>, System.Collections.Generic.List<Alreto.Revit.FamilyStudio.Abstract.IFamily>, System.Collections.Generic.List<Alreto.Revit.FamilyStudio.Abstract.IFamily>>;

namespace FamilyStudio.Tests;

/// <summary>
/// Folders to Search and shared libraries below their dialogs. ConfigurationManager's reader names
/// a message box (WPF) in a catch, so Mono cannot run a read of an existing configuration: only a
/// first save, and the library side of adding and removing a shared library, run here.
/// </summary>
public class ConfigurationTests
{
    private static string SaveSofa(RevitSession session)
    {
        var folder = AddInServices.NewLibraryFolder();
        AddInServices.SaveFamilyFile(session.Application, folder, "Sofa", "Two Seat");
        return folder;
    }

    [Fact]
    public void FoldersToSearchAndSharedLibrariesAreSavedInTheirTwoFiles()
    {
        var session = new RevitSession(version: "2033");
        var families = SaveSofa(session);
        var views = RevitSession.NewFolder("views");
        var configuration = AddInServices.Build().GetRequiredService<IConfigurationManager>();
        // A folder the library has taken in keeps the hashes its row shows as up to date.
        var row = new DirectoryPathViewModel(new DirectoryPath(ItemModeTypeEnum.Family) { Directory = families, Location = "Office" }, Logger.None);
        row.DirectoryPath.FamilyNamesAndDateHashes = row.ActualFamilyNamesAndDateHashes;
        // The settings folder, made when the add-in starts, has since been removed.
        Directory.Delete(configuration.SettingFileDirectoryPath, true);

        configuration.SaveToCentralConfiguration(new Configuration
        {
            DirectoryPaths = { row.DirectoryPath, new DirectoryPath(ItemModeTypeEnum.View) { Directory = views, Location = "Office" } },
            SharedDatabasePaths = { new SharedDatabaseItemModel { Path = "Families_Shared.JSON", Type = ItemModeTypeEnum.Family } }
        });

        Assert.Equal(new[] { $"{families}$Office$Family${string.Join(",", row.ActualFamilyNamesAndDateHashes)}", $"{views}$Office$View$" },
            File.ReadAllLines(configuration.FilePathForDirectories));
        // The shared settings file exports these lines as they are and imports them back here.
        var shared = Assert.Single(JArray.Parse(File.ReadAllText(configuration.FilePathDatabase)));
        Assert.Equal("Families_Shared.JSON", (string)shared["Path"]);
        Assert.Equal((int)ItemModeTypeEnum.Family, (int)shared["Type"]);
    }

    [Fact]
    public void EqualFolderEntriesAreOneInASetAndAConfigurationOfManyIsHashed()
    {
        var folders = Enumerable.Range(0, 50).Select(i => new DirectoryPath(ItemModeTypeEnum.Family) { Directory = $"Lib{i}", Location = "Office" }).ToList();
        // A view folder without a Location of its own keeps its catalogue in the default folder.
        var views = new DirectoryPath(ItemModeTypeEnum.View) { Directory = "Views" };

        Assert.Single(new HashSet<DirectoryPath> { folders[0], new DirectoryPath(ItemModeTypeEnum.Family) { Directory = "Lib0", Location = "Office" } });
        Assert.Contains(new DirectoryPath(ItemModeTypeEnum.View) { Directory = "Views" }, new[] { views });
        Assert.False(views.Equals(null));
        var configuration = new Configuration { DirectoryPaths = folders };
        Assert.Equal(configuration.GetHashCode(configuration), configuration.GetHashCode(new Configuration { DirectoryPaths = Enumerable.Reverse(folders).ToList() }));
    }

    [Fact]
    public async Task ASharedLibraryJoinsTheLibraryReadOnlyAndLeavesIt()
    {
        var session = new RevitSession(version: "2034");
        var colleague = AddInServices.Build();
        AddInServices.AddLibraryFolder(colleague, SaveSofa(session));
        var catalogue = Directory.GetFiles(colleague.GetRequiredService<IConfigurationManager>().SettingFileDirectoryPath, "Families_*.JSON").Single();

        var services = AddInServices.Build();
        var library = services.GetRequiredService<IRepository<IFamily, int>>();
        var database = services.GetRequiredService<IDatabaseManager<FamilyLists, object>>();
        // The family list refreshes on this event by awaiting the main window's dispatcher (WPF).
        var updates = 0;
        database.DatabaseUpdatedEvent += (_, _) => updates++;
        var withShared = new Configuration { SharedDatabasePaths = { new SharedDatabaseItemModel { Path = catalogue, Type = ItemModeTypeEnum.Family } } };
        // Before joining, DatabaseSharedViewModel looks for the catalogue among the Folders to Search, none saved yet.
        services.GetRequiredService<DocumentScanner>();
        Assert.Empty((await ValidateJsonStorage.CompareSharedPathToActivePathOnDuplicateFamilies(Path.GetFileName(catalogue))).Key);

        // What DatabaseSharedViewModel.Apply hands on after saving the configuration.
        database.UpdateFileDatabase(new Configuration(), withShared);
        var sofa = Assert.Single(library.GetAll());
        Assert.Equal(("Sofa", true), (sofa.Name, sofa.SharedSource));

        database.UpdateFileDatabase(withShared, new Configuration());
        Assert.Empty(library.GetAll());
        Assert.Equal(2, updates);
    }
}
