/*
 * Contract for updating the databases when the configuration changes. Each update takes the old
 * and new Configuration, an optional progress reporter and cancellation service, and returns a
 * result typed by the interface's generic parameters. DatabaseUpdatedEvent reports changes.
 */
using Alreto.Common.RevitExtender;
using Alreto.Common.WPFEssentials.Cancellation;
using Alreto.Common.WPFEssentials.Services;
using System;

namespace Alreto.Revit.FamilyStudio.Persistence.DB;
public interface IDatabaseManager<TUpdateDirectoryResult, TUpdateFileDatabaseResult>
{
    event EventHandler<DBChangedEventArgs> DatabaseUpdatedEvent;

    /// <summary>
    /// Only this update also takes a backup path, which defaults to empty.
    /// </summary>
    GenericDoableOperationResult<TUpdateDirectoryResult> UpdateSearchDirectoryDatabase(
        Configuration oldValue,
        Configuration newValue,
        IProgressReporter progressReporter = null,
        ICancellationService cancellationService = null,
        string backupPath = "");


    GenericDoableOperationResult<TUpdateFileDatabaseResult> UpdateFileDatabase(
        Configuration oldConfiguration,
        Configuration newConfiguration,
        IProgressReporter progressReporter = null,
        ICancellationService cancellationService = null);
}
