/*
 * Contract for turning scanned families into IFamily lists, either inside the Revit context as a
 * task or synchronously. Both take optional progress reporting, cancellation and a backup folder
 * that defaults to empty.
 */
using Alreto.Common.RevitExtender;
using Alreto.Common.WPFEssentials.Cancellation;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Models;

namespace Alreto.Revit.FamilyStudio.Services
{
    internal interface IFamilyFileLoader
    {
        Task<GenericDoableOperationResult<List<IFamily>>> GetFamiliesInRevitContext(IEnumerable<ScannedFamily> scannedFamilies, IProgressReporter progressReport = null, ICancellationService cancellationService = null, string backupfolder = "");

        GenericDoableOperationResult<List<IFamily>> GetFamilies(IEnumerable<ScannedFamily> scannedFamilies, IProgressReporter progressReport = null, ICancellationService cancellationService = null, string backupfolder = ""); 
    }
}
