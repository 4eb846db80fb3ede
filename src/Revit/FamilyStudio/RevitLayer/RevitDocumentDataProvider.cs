/*
 * Reports facts about the open Revit session: whether the active document is a family or a
 * project, the Revit version, and the document's name and path. Document data is read inside
 * RevitContextUtilities calls.
 */
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Alreto.Common.RevitExtender;
using Alreto.Common.RevitAPI;
using Alreto.Revit.FamilyStudio.Services;

namespace Alreto.Revit.FamilyStudio.RevitLayer
{
    public class RevitDocumentDataProvider : IRevitDataProvidingService
    {
        public Task<GenericDoableOperationResult<RevitDocumentType>> GetRevitFileType()
        {
            return RevitContextUtilities.DoInRevitContextAsync(() =>
            {
                Document sourceDocument = null;
                // The last open document that has an active view wins. Family documents have no
                // ProjectInformation, so a null there marks a family; when no document matches at
                // all, the result falls through to Project.
                foreach (var document in RevitCentral.Data.App.Documents.OfType<Document>())
                {
                    if (document.ActiveView is not null)
                    {
                        sourceDocument = document;
                    }
                }
                
                var type = sourceDocument is { ProjectInformation: null} ? RevitDocumentType.Family : RevitDocumentType.Project;
                return new GenericDoableOperationResult<RevitDocumentType>() { OperationSucceeded = true, Return = type };
            });
        }

        public string GetRevitVersion() => RevitCentral.Data.RevitVersion;

        public async Task<GenericDoableOperationResult<string>> GetRevitDocumentName()
        {
            // The type is resolved first, in its own Revit-context call. Only projects gain
            // ".rvt", so a project titled "Tower" gives "Tower.rvt", while a family's title is
            // returned as is.
            var type = await GetRevitFileType();
            return await RevitContextUtilities.DoInRevitContextAsync(() =>
            {
                var extension = string.Empty;
                if (type.Return == RevitDocumentType.Project)
                        extension = ".rvt";
                return new GenericDoableOperationResult<string>()
                {
                    OperationSucceeded = true,
                    Return = RevitCentral.Data.Doc.Title + extension,
                };
            });
        }

        public Task<GenericDoableOperationResult<string>> GetRevitDocumentPath() =>
            RevitContextUtilities.DoInRevitContextAsync(() => new GenericDoableOperationResult<string>()
            {
                OperationSucceeded = true,
                Return = RevitCentral.Data.Doc.RetrieveLocalPath()
            });
    }
}
