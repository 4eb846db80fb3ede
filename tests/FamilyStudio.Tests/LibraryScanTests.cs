using System.Collections.ObjectModel;
using Alreto.Common.RevitExtender;
using Alreto.Common.WPFEssentials.Cancellation;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Models;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.ViewModels;
using Autodesk.Revit.ApplicationServices;
using Microsoft.Extensions.DependencyInjection;
using Database = Alreto.Revit.FamilyStudio.Persistence.DB.IDatabaseManager<(System.Collections.Generic.List<Alreto.Revit.FamilyStudio.Abstract.IFamily>,
    System.Collections.Generic.List<Alreto.Revit.FamilyStudio.Abstract.IFamily>, System.Collections.Generic.List<Alreto.Revit.FamilyStudio.Abstract.IFamily>), object>;

namespace FamilyStudio.Tests;

public class LibraryScanTests
{
    /// <summary>What "Folders to Search" does for a family folder: save the folder list, scan it, update the library.</summary>
    private static (GenericDoableMappedOperation<string> Scan, (List<IFamily> Added, List<IFamily> Removed, List<IFamily> Replaced) Changes,
        DBChangedEventArgs Event) Update(IServiceProvider services, DirectoryPath library, ICancellationService cancellation = null)
    {
        // The old configuration is read before the save, so the update compares the previous
        // folder list with the new one.
        var configuration = services.GetRequiredService<IConfigurationManager>();
        var old = configuration.ReadFromCentralConfiguration();
        configuration.SaveToCentralConfiguration(new Configuration { DirectoryPaths = { library } });
        DBChangedEventArgs updated = null;
        // In the add-in the library families' notifying center listens here.
        services.GetRequiredService<Database>().DatabaseUpdatedEvent += (_, e) => updated = e;
        // The scan runs before the update, and the update itself is handed only the two
        // configurations.
        var scan = services.GetRequiredService<IFamilyScanner>().Scan(new[] { library.Directory });
        // UpdateSearchDirectoryDatabase is on FamilyDatabaseManager, not on the interface.
        var result = ((FamilyDatabaseManager)services.GetRequiredService<Database>()).UpdateSearchDirectoryDatabase(old, configuration.ReadFromCentralConfiguration(),
            cancellationService: cancellation);
        // The update succeeds even when the scan reported a file it could not read.
        Assert.True(result.OperationSucceeded);
        return (scan, (result.Return.addedFamilies, result.Return.removedFamilies, result.Return.editedFamilies), updated);
    }

    private static string[] Names(IEnumerable<IFamily> families) => families.Select(f => f.Name).OrderBy(n => n).ToArray();

    [Fact]
    public void AFolderOfFamilyFilesBecomesTheJsonLibraryAndComesBackWithThisVersionOrOlder()
    {
        var session = new RevitSession();
        // The catalogue is written to Location, not to the scanned folder.
        var library = new DirectoryPath(ItemModeTypeEnum.Family) { Directory = RevitSession.NewFolder("families"), Location = RevitSession.NewFolder("catalogues") };
        AddInServices.SaveFamilyFile(session.Application, library.Directory, "Chair", "Small", "Large");
        // Sofa is saved by a 2025 application and is left out of the library, so only Chair is
        // added.
        AddInServices.SaveFamilyFile(new Application("2025"), library.Directory, "Sofa", "Wide");

        var (_, changes, updated) = Update(AddInServices.Build(configurationInMemory: true), library);

        Assert.Equal(new[] { "Chair" }, Names(changes.Added));
        Assert.Equal(new[] { "Chair" }, Names(updated.AddedFamilies));
        // The catalogue stores each family's types, here "Large".
        Assert.Contains("\"Large\"", File.ReadAllText(Assert.Single(Directory.GetFiles(library.Location, "Families_*.JSON"))));

        // The next start reads the library back, with a shared catalogue made by colleagues on other versions.
        var shared = Path.Combine(library.Location, "Shared.JSON");
        // The session's version is older than 2025, so reading back keeps Stool (2023) and drops
        // Bench (2025).
        new JSONCollection(shared).Create(new List<IFamily> { new FamilyObject { Name = "Stool", Version = "2023" }, new FamilyObject { Name = "Bench", Version = "2025" } });
        var services = AddInServices.Build(configurationInMemory: true);
        services.GetRequiredService<IConfigurationManager>().SaveToCentralConfiguration(new Configuration
        {
            DirectoryPaths = { library }, SharedDatabasePaths = { new SharedDatabaseItemModel { Path = shared, Type = ItemModeTypeEnum.Family } }
        });
        (services.GetRequiredService<IRepository<IFamily, int>>() as JSONContext)!.InitializeCollection();
        var families = services.GetRequiredService<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>();
        families.InitializeNotifiableObject();

        Assert.Equal(new[] { "Chair", "Stool" }, families.NotifiableObject.Select(f => f.Name).OrderBy(n => n));
        var chair = families.NotifiableObject.Single(f => f.Name == "Chair");
        // A library family is listed without its content loaded.
        Assert.False(chair.Property.LoadedContent);
        // Types come back in the order they were saved.
        Assert.Equal(new[] { "Small", "Large" }, chair.Property.FamilyTypes.Select(t => t.Name));
    }

    [Fact]
    public void ARescanAddsNewFilesReplacesChangedOnesAndDropsRemovedOnes()
    {
        var session = new RevitSession();
        var library = new DirectoryPath(ItemModeTypeEnum.Family) { Directory = RevitSession.NewFolder("families"), Location = RevitSession.NewFolder("catalogues") };
        var chair = AddInServices.SaveFamilyFile(session.Application, library.Directory, "Chair", "Small");
        var desk = AddInServices.SaveFamilyFile(session.Application, library.Directory, "Desk", "120x60");
        var services = AddInServices.Build(configurationInMemory: true);
        Update(services, library);

        File.Delete(chair);
        AddInServices.SaveFamilyFile(session.Application, library.Directory, "Chair", "Small", "Tall");
        // Moving the write time a minute ahead lets the rescan see the Chair file as changed.
        File.SetLastWriteTime(chair, DateTime.Now.AddMinutes(1));
        File.Delete(desk);
        AddInServices.SaveFamilyFile(session.Application, library.Directory, "Lamp", "Floor");
        var broken = Path.Combine(library.Directory, "Broken.rfa");
        // An .rfa file that is not a family, which the scan cannot read.
        File.WriteAllText(broken, "not a family");

        var (scan, changes, updated) = Update(services, library);

        Assert.Equal(new[] { "Lamp" }, Names(changes.Added));
        Assert.Equal(new[] { "Chair" }, Names(changes.Replaced));
        Assert.Equal(new[] { "Desk" }, Names(changes.Removed));
        Assert.Equal(new[] { "Desk" }, Names(updated.RemovedFamilies));
        Assert.Equal(new[] { "Chair" }, Names(updated.ModifiedFamilies));
        // The catalogue file's name is derived from the scanned folder's path and kept in
        // Location.
        var catalogue = new JSONCollection(Path.Combine(library.Location, JSONContext.GetJsonFamilyCacheFileName(library.Directory)));
        Assert.True(catalogue.Load());
        // Broken.rfa is not in the catalogue, and Desk has been dropped.
        Assert.Equal(new[] { "Chair", "Lamp" }, Names(catalogue.Families));
        Assert.Equal(new[] { "Small", "Tall" }, catalogue.Families.Single(f => f.Name == "Chair").FamilyTypes.Select(t => t.Name));
        // A file that cannot be read is reported by its path while the others are scanned.
        Assert.False(scan.OperationSucceeded);
        // The failure is keyed by the unreadable file's path.
        Assert.Equal(broken, scan.MappedException.GetMappedExceptions().Single().Key);

        // With nothing changed since, the library is left as it is.
        (_, changes, updated) = Update(services, library);
        Assert.Empty(changes.Added.Concat(changes.Replaced).Concat(changes.Removed));
        // No event is raised when nothing changed.
        Assert.Null(updated);
    }

    [Fact]
    public void CancellingWhileNewFilesLoadKeepsTheFamiliesStillToRemoveAndSaysSo()
    {
        var session = new RevitSession();
        var library = new DirectoryPath(ItemModeTypeEnum.Family) { Directory = RevitSession.NewFolder("families"), Location = RevitSession.NewFolder("catalogues") };
        var desk = AddInServices.SaveFamilyFile(session.Application, library.Directory, "Desk", "120x60");
        var services = AddInServices.Build(configurationInMemory: true);
        Update(services, library);
        File.Delete(desk);
        AddInServices.SaveFamilyFile(session.Application, library.Directory, "Lamp", "Floor");
        // The user cancels while the new file is loaded.
        var locator = services.GetRequiredService<IProgressServiceLocator>();
        // The cancellation service is registered under this type, then fetched, and cancelled
        // before the update starts.
        locator.CreateCancellationService(GetType());
        var cancellation = locator.GetCancellationService(GetType())!;
        cancellation.Cancel();

        var (_, changes, updated) = Update(services, library, cancellation);

        // Lamp is still added, but removing Desk is skipped, so the library keeps both.
        Assert.Equal(new[] { "Lamp" }, Names(updated.AddedFamilies));
        Assert.Empty(updated.RemovedFamilies);
        Assert.Empty(changes.Removed);
        Assert.Equal(new[] { "Desk", "Lamp" }, Names(services.GetRequiredService<IRepository<IFamily, int>>().GetAll()));
    }

    [Fact]
    public void AMissingFolderIsReportedByItsPathWhileTheOthersAreScanned()
    {
        var session = new RevitSession();
        var families = RevitSession.NewFolder("families");
        AddInServices.SaveFamilyFile(session.Application, families, "Chair", "Small");
        // A folder that does not exist, as after a rename.
        var renamed = Path.Combine(families, "Renamed");
        var scanner = AddInServices.Build().GetRequiredService<IFamilyScanner>();

        // The missing folder comes first to show it does not stop the scan of the folder after it.
        var scan = scanner.Scan(new[] { renamed, families });

        Assert.False(scan.OperationSucceeded);
        Assert.Equal(renamed, scan.MappedException.GetMappedExceptions().Single().Key);
        Assert.Equal("Chair", scanner.ScannedFamilies.Single().Name);
    }

    [Fact]
    public void ACatalogueIsReadWithAFamilySavedWithoutTypesAndLeftAsItIsWhenItCannotBeRead()
    {
        new RevitSession();
        var library = new DirectoryPath(ItemModeTypeEnum.Family) { Directory = RevitSession.NewFolder("families"), Location = RevitSession.NewFolder("catalogues") };
        var file = Path.Combine(library.Location, JSONContext.GetJsonFamilyCacheFileName(library.Directory));
        var catalogue = new JSONCollection(file);
        // A family saved with null FamilyTypes is read back with an empty list.
        catalogue.Create(new List<IFamily> { new FamilyObject { Name = "Stool", Version = "2024", FamilyTypes = null } });
        Assert.True(catalogue.Load());
        Assert.Empty(catalogue.Families.Single().FamilyTypes);

        // A write cut short leaves the second family's line unfinished, so the start cannot read the catalogue.
        File.AppendAllText(file, "{\"Name\":\"De");
        var services = AddInServices.Build(configurationInMemory: true);
        services.GetRequiredService<IConfigurationManager>().SaveToCentralConfiguration(new Configuration { DirectoryPaths = { library } });
        var repository = services.GetRequiredService<IRepository<IFamily, int>>();
        ((JSONContext)repository).InitializeCollection();
        // Neither change reaches the library while its catalogue cannot be read.
        repository.Replace(new List<IFamily> { new FamilyObject { Name = "Stool", Version = "2024" } }, library);
        repository.Insert(new List<IFamily> { new FamilyObject { Name = "Desk", Version = "2024" } }, library);

        Assert.Empty(repository.GetAll());
        Assert.Contains("\"Stool\"", File.ReadAllText(file));
    }
}
