using Alreto.Common.RevitExtender;
using Alreto.Revit.FamilyStudio.RevitLayer;

namespace Alreto.Revit.FamilyStudio.Services;

/// <summary>
/// Defines a contract for retrieving major data of the Revit environment to the user 
/// </summary>
public interface IRevitDataProvidingService
{
    /// <summary>
    /// A method to retrieve the running revit version
    /// </summary>
    /// <returns>
    /// A <see cref="string"/> of the active revit version 
    /// </returns>
    string GetRevitVersion();

    /// <summary>
    /// Get the file type of the active document
    /// </summary>
    /// <returns>
    /// A <see cref="RevitDocumentType"/>
    /// </returns>
    Task<GenericDoableOperationResult<RevitDocumentType>> GetRevitFileType();

    /// <summary>
    /// A method to retrieve the active document name
    /// </summary>
    /// <returns>
    /// A <see cref="string"/> of the active document name
    /// </returns>
    Task<GenericDoableOperationResult<string>> GetRevitDocumentName();

    /// <summary>
    /// A method to rerieve the path of the active document
    /// </summary>
    /// <returns>
    /// A <see cref="string"/> of the active document path
    /// </returns>
    Task<GenericDoableOperationResult<string>> GetRevitDocumentPath();
}
