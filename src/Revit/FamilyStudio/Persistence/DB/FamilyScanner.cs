/*
 * Walks each given root folder recursively for .rfa files and records a ScannedFamily for each
 * one, comparing it with the repository's stored families. FamilyDatabaseManager later reads
 * ScannedFamilies and Paths. Each Scan replaces both. Failures for a folder or a file go into a
 * MappedException keyed by path and do not stop the scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitExtender;
using Alreto.Common.WPFEssentials.Cancellation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Models;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;

namespace Alreto.Revit.FamilyStudio.Persistence.DB
{
    internal class FamilyScanner : IFamilyScanner
    {
        public FamilyScanner(IRepository<IFamily, int> repository)
        {
            Repository = repository;
            ScannedFamilies = new List<ScannedFamily>();
            Paths = new List<string>();
        }

        public IRepository<IFamily, int> Repository { get; set; }
        public List<ScannedFamily> ScannedFamilies { get; set; }
        public List<string> Paths { get; set; }

        public GenericDoableMappedOperation<string> Scan(IEnumerable<string> familyPaths,
            IProgressReporter progressReporter = null, ICancellationService cancellationService = null,
            string backupPath = "")
        {
            var genericDoableMappedOperation = new GenericDoableMappedOperation<string>
                { OperationSucceeded = true, MappedException = new MappedException<string>() };
            // Paths keeps every root as given, including missing ones.
            Paths = familyPaths?.ToList() ?? new List<string>();

            ScannedFamilies.Clear();

            // A null or empty input returns success with empty results.
            if (familyPaths == null || !familyPaths.Any())
                return genericDoableMappedOperation;

            // Loaded once, so the per-file matching below runs in memory.
            var currentFamilies = Repository.GetAll();

            // A root folder that was deleted or renamed is recorded under its path like an
            // unreadable file, and the other folders are still scanned.
            var existingPaths = familyPaths.Where(Directory.Exists).ToList();
            foreach (var missing in familyPaths.Where(fp => !existingPaths.Contains(fp)))
            {
                genericDoableMappedOperation.MappedException.AddException(missing, new DirectoryNotFoundException($"Directory {missing} does not exist"));
                genericDoableMappedOperation.OperationSucceeded = false;
            }

            // Lists every existing folder once just to get the progress total.
            var totalCount = existingPaths.Sum(fp => Directory.GetFiles(fp, "*.rfa", SearchOption.AllDirectories)
                .Count());
            // A file that throws never advances UpdatablesDone, so the reported count can end
            // below the total.
            var progress = new UpdatableProgress
                { UpdatableTotalCount = totalCount, StatusMessage = "Checking Family Versions.." };

            foreach (var rootPath in existingPaths)
            foreach (var rfa in Directory.GetFiles(rootPath, "*.rfa", SearchOption.AllDirectories))
                try
                {
                    // Takes the file name without its extension by dropping every ".rfa" from the
                    // path and keeping the part after the last directory separator.
                    var famName = rfa.Replace(".rfa", "").Split(Path.DirectorySeparatorChar).Last();
                    // Format gives the Revit version the file was saved in; a file it cannot read
                    // ends up in the catch.
                    var version = BasicFileInfo.Extract(rfa).Format;
                    // Name, version and path must all match. A file re-saved in another version
                    // finds no match, so it gets AlreadyExists false; if that version is the
                    // current one, the manager treats it as newly added.
                    var currentFam = currentFamilies.FirstOrDefault(f =>
                        f.Name == famName && f.Version == version && f.Path == rfa);
                    // ToBeIncluded is true only for files saved in RevitCentral.Data.RevitVersion.
                    // Modified is set when the stored ModifiedDate differs from the file's last
                    // write time.
                    var scannedFamily = new ScannedFamily
                    {
                        Version = version, Name = famName, BackupPath = backupPath,
                        ToBeIncluded = version == RevitCentral.Data.RevitVersion,
                        RootPath = rootPath,
                        FamilyPath = rfa,
                        AlreadyExists = currentFam != null,
                        Modified = currentFam != null
                                   && currentFam.ModifiedDate != System.IO.File.GetLastWriteTime(rfa)
                    };

                    progress.UpdatablesDone++;
                    progress.UpdatableName = famName;
                    progressReporter?.Report(progress);

                    ScannedFamilies.Add(scannedFamily);
                    // Cancelling returns at once with only the files reached so far and skips the
                    // final null report.
                    if (cancellationService?.IsCancellationRequested() ?? false)
                        return genericDoableMappedOperation;
                }
                catch (Exception e)
                {
                    // Errors are keyed by the file path and the loop moves on.
                    genericDoableMappedOperation.MappedException.AddException(rfa, e);
                    genericDoableMappedOperation.OperationSucceeded = false;
                }

            // Sent once after the last file, when the scan was not cancelled.
            progressReporter?.Report(null);
            return genericDoableMappedOperation;
        }
    }
}
