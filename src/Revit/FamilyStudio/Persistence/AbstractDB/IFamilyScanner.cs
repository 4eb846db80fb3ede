using Alreto.Common.RevitExtender;
using Alreto.Common.WPFEssentials.Cancellation;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Models;

namespace Alreto.Revit.FamilyStudio.Persistence.AbstractDB;

/// <summary>
/// Scans the family files in a set of paths and keeps the results in ScannedFamilies.
/// </summary>
public interface IFamilyScanner
{
    /// <summary>
    ///     A collection of the scanned families found in the paths
    /// </summary>
    List<ScannedFamily> ScannedFamilies { get; }

    /// <summary>
    ///     A collection of the paths to scann
    /// </summary>
    List<string> Paths { get; }

    /// <summary>
    ///     The main method used to discover the contents in the files residing in the previously specified paths
    /// </summary>
    /// <returns>
    ///     A GenericResult of <see cref="List{T}" /> which holds the scanned results and the instance of the scanner itself
    /// </returns>
    GenericDoableMappedOperation<string> Scan(
        IEnumerable<string> familyPaths,
        IProgressReporter progressReporter = null,
        ICancellationService cancellationService = null,
        string backupPath = "");
}
