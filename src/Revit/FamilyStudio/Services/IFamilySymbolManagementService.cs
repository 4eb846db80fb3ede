/*
 * Contract for family type operations. Renaming comes from IElementRenamingService<IFamilySymbol>,
 * with placement, deletion, instance selection and lookup, and duplication under a new name added;
 * most calls are tasks returning a GenericDoableOperationResult.
 */
using Autodesk.Revit.DB;
using Alreto.Common.RevitAPI.Extensions.OperationsResults;
using Alreto.Common.RevitExtender;
using Alreto.Revit.FamilyStudio.Abstract;

namespace Alreto.Revit.FamilyStudio.Services;

public interface IFamilySymbolManagementService : IElementRenamingService<IFamilySymbol>
{
    Task<GenericDoableOperationResult> PlaceFamilyTypeAsync(IFamilySymbol familyType);

    Task<GenericDoableOperationResult<ElementsDeletionResult>> DeleteFamilySymbols(List<IFamilySymbol> symbols);

    /// <summary>
    /// Synchronous check; reason is an out parameter, so every implementation must assign it, even
    /// when placement is allowed.
    /// </summary>
    bool CanPlaceFamilySymbol(IFamilySymbol familySymbol, out string reason);

    Task<GenericDoableOperationResult<List<ElementId>>> SelectInstancesOfType(IFamilySymbol family, bool inActiveViewOnly = false);
    Task<GenericDoableOperationResult<List<Element>>> GetInstances(IFamilySymbol family);

    Task<GenericDoableOperationResult<IFamilySymbol>> Duplicate(
        IFamilySymbol familySymbol,
        string name);
}
