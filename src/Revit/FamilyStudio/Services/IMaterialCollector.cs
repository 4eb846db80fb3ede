using Autodesk.Revit.DB;
using Alreto.Common.RevitExtender;

namespace Alreto.Revit.FamilyStudio.Services;

/// <summary>
///     defines a single method to collect material elements.
/// </summary>
public interface IMaterialCollector
{
    /// <summary>
    /// Collects the material elements of the active document.
    /// </summary>
    Task<GenericDoableOperationResult<List<Element>>> GetMaterial();
}
