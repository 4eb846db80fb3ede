/*
 * Contract for family operations in Revit. It inherits renaming from
 * IElementRenamingService<IFamily> and adds deletion, document loading, generated and custom
 * thumbnails, tags, instance selection, and loading with IFamilyLoadOptions. Every member except
 * RetrieveRevitFamily returns a GenericDoableOperationResult, most of them wrapped in a Task.
 */
using System.Drawing;
using Autodesk.Revit.DB;
using Alreto.Common.RevitAPI.Extensions.OperationsResults;
using Alreto.Common.RevitExtender;
using Alreto.Revit.FamilyStudio.Abstract;

namespace Alreto.Revit.FamilyStudio.Services;

public interface IFamilyManagementService : IElementRenamingService<IFamily>
{
    Task<GenericDoableOperationResult<ElementsDeletionResult>> DeleteFamilies(List<IFamily> families);

    Task<GenericDoableOperationResult<Document>> LoadFamilyDocument(IFamily family);

    Task<GenericDoableOperationResult<Image>> GetThumbnail(IFamily family, string familyPath = null);

    GenericDoableOperationResult<Image> GetCustomThumbnail(IFamily family);

    GenericDoableOperationResult AssignCustomThumbnail(IFamily family, string imagePath);

    Task<GenericDoableOperationResult<List<ElementId>>> SelectInstancesOfFamily(IFamily family, bool inActiveViewOnly = false);

    /// <summary>
    /// Unlike the other members, this one returns the Revit Element directly rather than a result
    /// wrapper.
    /// </summary>
    Element RetrieveRevitFamily(IFamily family);

    Task<GenericDoableOperationResult<bool>> IsThumbnailBlocked(IFamily family);

    Task<GenericDoableOperationResult<IFamily>> LoadFamily(IFamily family, IFamilyLoadOptions loadOption);

    Task<GenericDoableOperationResult> AssignTags(IFamily family, IEnumerable<string> tags);

    Task<GenericDoableOperationResult<List<string>>> GetTags(IFamily family);
}
