/*
 * Resolves the Revit document that owns a detail element. It loads the cache and looks the owner
 * up by DocumentOwnerId. When the stored path is the active document, it returns that document;
 * otherwise it opens the file from disk. A cache miss falls back to the element's own
 * DocumentOwnerPath, and any failure ends in null.
 */
using Autodesk.Revit.DB;
using Alreto.Common.RevitAPI;
using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.Services.DetailElements;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Alreto.Revit.FamilyStudio.Models.Documents
{
    /// <summary>
    /// Class receives a revit document from a cache, if not opens from the path
    /// </summary>
    public static class RevitDocumentReceiver
    {
        /// <summary>
        /// Open Document file by hash code
        /// </summary>
        /// <param name="detailElementModel">Detail Element for getting document hash and document path</param>
        /// <returns>Return Document file</returns>
        public static async Task<Document> GetDocumentByTitle(DetailElementModel detailElementModel)
        {
            var databaseContainer =
                await CachedElements.ExtractAllDetailElements();
            // Without a loaded cache, the element's own path is not tried either.
            if (databaseContainer == null)
            {
                return null;
            }

            var hashCode = detailElementModel.DocumentOwnerId;
            var documentFilePath = detailElementModel.DocumentOwnerPath;

            // Keys are hashes of title plus path, the same value a DocumentContainer stores as
            // HashId and the element copies into DocumentOwnerId.
            if (databaseContainer.HashAndDocumentContainers.TryGetValue(hashCode, out var documentContainer))
            {
                try
                {
                    return RevitCentral.Data.IsActiveDocument(documentContainer.Path) ? RevitCentral.Data.UiApp.ActiveUIDocument.Document : RevitCentral.Data.App.OpenDocumentFile(documentContainer.Path);
                }
                catch (Exception exception)
                {
                    Serilog.Log.Error(exception, "Error on RevitDocumentReceiver");
                    // After logging, the same open is attempted once more; a second failure is
                    // only logged and falls through to null.
                    try
                    {
                        return RevitCentral.Data.IsActiveDocument(documentContainer.Path) ? RevitCentral.Data.UiApp.ActiveUIDocument.Document : RevitCentral.Data.App.OpenDocumentFile(documentContainer.Path);
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Error(ex, "Error on RevitDocumentReceiver");
                    }
                }
            }
            else
            {
                // Without the file on disk, nothing is opened and null is returned.
                if (File.Exists(documentFilePath))
                {
                    try
                    {
                        return RevitCentral.Data.IsActiveDocument(documentFilePath) ? RevitCentral.Data.UiApp.ActiveUIDocument.Document : RevitCentral.Data.App.OpenDocumentFile(documentFilePath);
                    }
                    catch (Exception exception)
                    {
                        Serilog.Log.Error(exception, "Error on RevitDocumentReceiver");
                    }
                }
            }
            return null;
        }
    }
}
