/*
 * Opens each scanned family file in Revit, reads its category, title and FamilyManager into a
 * FamilyObject, and closes the file without saving. GetFamiliesInRevitContext only moves
 * GetFamilies onto the Revit API context; GetFamilies does the actual work. Per-file exceptions
 * collect in the _exceptions field, which each call resets. When the error-handling setting is on,
 * the shared RevitWarningCollector is subscribed to FailuresProcessing for the whole run, tagged
 * with the current file path, and unsubscribed in a finally block. Cancellation is checked after
 * each file.
 */
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Models;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Services.Settings;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Common.WPFEssentials.Cancellation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Alreto.Common.RevitExtender;
using RevitCentral = Alreto.Common.RevitAPI.RevitCentral;
using Alreto.Common.RevitExtender.Discards;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Serilog;

namespace Alreto.Revit.FamilyStudio.RevitLayer
{
    internal class VirtualFamilyLoader : IFamilyFileLoader
    {
        public Task<GenericDoableOperationResult<List<IFamily>>> GetFamiliesInRevitContext(IEnumerable<ScannedFamily> scannedFamilies,
            IProgressReporter progressReport = null, ICancellationService cancellationService = null,
            string backupFolder = "")
        {
            return RevitContextUtilities.DoInRevitContextAsync(() =>
                GetFamilies(scannedFamilies, progressReport, cancellationService, backupFolder));
        }

        /// <summary>
        /// Holds the exceptions from the current run on this instance. It is replaced at the start
        /// of every GetFamilies call, and again just before its contents become a failed result.
        /// </summary>
        private Queue<Exception> _exceptions = new Queue<Exception>();

        public GenericDoableOperationResult<List<IFamily>> GetFamilies(IEnumerable<ScannedFamily> scannedFamilies,
            IProgressReporter progressReport = null, ICancellationService cancellationService = null,
            string backupFolder = "")
        {
            var families = new List<IFamily>();
            // The total is the input count, which enumerates scannedFamilies once before the loop
            // enumerates it again.
            var progress = new UpdatableProgress { UpdatableTotalCount = scannedFamilies.Count(), StatusMessage = string.Empty };
            var counter = 1;
            _exceptions = new Queue<Exception>();

            try
            {
                if (ApplicationSettings.Current.IsErrorHandle)
                {
                    RevitWarningCollector.Instance.ClearCollector();
                    RevitCentral.Data.App.FailuresProcessing += RevitWarningCollector.Instance.FailuresProcessing;
                }
                
                foreach (var f in scannedFamilies)
                {
                    Document loadedDocument = null;
                    try
                    {
                        if (ApplicationSettings.Current.IsErrorHandle)
                        {
                            RevitWarningCollector.Instance.ProcessedElementName = f.FamilyPath;
                        }
                        
                        // A file that fails to open, or whose owner family cannot be read, is
                        // logged and queued, and the loop moves on to the next file.
                        loadedDocument = RevitCentral.Data.App.OpenDocumentFile(f.FamilyPath);
                        
                        var famCategory = loadedDocument.OwnerFamily.FamilyCategory.Name;
                        // Example: a title of "Chair.rfa" becomes the family name "Chair".
                        var familyName = loadedDocument.Title.Replace(".rfa", string.Empty);

                        families.Add(new FamilyObject(loadedDocument.FamilyManager, familyName, famCategory, f.FamilyPath)
                        {
                            ModifiedDate = File.GetLastWriteTime(f.FamilyPath),
                            DirectoryPath = f.RootPath,
                            Version = f.Version
                        });

                        // The counter only advances on success, so with one failed file out of
                        // five, the last report shows four done.
                        progress.UpdatablesDone = counter++;
                        progress.UpdatableName = familyName + ".rfa";
                        progressReport?.Report(progress);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error loading family: " + f.FamilyPath);
                        _exceptions.Enqueue(e);
                    }
                    finally
                    {
                        // The document is closed with false so no changes are saved, whether the
                        // read succeeded or failed.
                        loadedDocument?.Close(false);
                    }

                    // The loop continues when there is no cancellation service or no cancellation
                    // has been requested. On cancellation, the partial list is returned as a
                    // success, and any queued exceptions stay in _exceptions until the next call
                    // resets them. The outer finally block still unsubscribes the warning
                    // collector.
                    if (cancellationService == null || !cancellationService.IsCancellationRequested())
                        continue;
                    RevitCentral.Data.UiDoc.RefreshActiveView();
                    return new GenericDoableOperationResult<List<IFamily>>
                    {
                        OperationSucceeded = true,
                        Return = families
                    };
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
            finally
            {
                if (ApplicationSettings.Current.IsErrorHandle)
                {
                    RevitCentral.Data.App.FailuresProcessing -= RevitWarningCollector.Instance.FailuresProcessing;
                }
            }
            
            // Any failed file fails the whole run, and the families that did load are not
            // returned. The queue is swapped out before its exceptions are wrapped in an
            // AggregateException.
            if (_exceptions.Any())
            {
                var exceptions = _exceptions;
                _exceptions = new Queue<Exception>();
                return new GenericDoableOperationResult<List<IFamily>>()
                {
                    Exception = new AggregateException(exceptions),
                    OperationSucceeded = false
                };
            }

            RevitCentral.Data.UiDoc.RefreshActiveView();

            return new GenericDoableOperationResult<List<IFamily>>
            {
                OperationSucceeded = true,
                Return = families
            };
        }
    }
}
