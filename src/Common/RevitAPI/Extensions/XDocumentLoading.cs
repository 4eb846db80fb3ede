using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Alreto.Common.RevitExtender;
using Autodesk.Revit.DB;
using RevitOLEFormat.OLEStorage;

namespace Alreto.Common.RevitAPI.Extensions
{
    /// <summary>
    /// Loads family files into a document, opens families for editing and reads a family file's
    /// preview, in Revit's API context.
    /// </summary>
    internal static class XDocumentLoading
    {
        /// <summary>
        /// EditFamily may not run inside a transaction, so this one opens none.
        /// </summary>
        public static Task<GenericDoableOperationResult<Document>> OpenFamilyEditor(Document document, Family family)
        {
            return RevitContextUtilities.DoInRevitContextAsync(() => new GenericDoableOperationResult<Document>
            {
                Return = document.EditFamily(family),
                OperationSucceeded = true
            });
        }

        public static Task<GenericDoableOperationResult<Family>> LoadFamilyFile(Document document, string path, IFamilyLoadOptions loadOptions)
        {
            return RevitContextUtilities.DoInRevitContextWithTransactionAsync(() =>
            {
                var loaded = document.LoadFamily(path, loadOptions, out Family family);
                return new GenericDoableOperationResult<Family> { OperationSucceeded = loaded, Return = family };
            }, document, $"Load {Path.GetFileNameWithoutExtension(path)}");
        }

        public static Task<GenericDoableOperationResult<FamilySymbol>> LoadFamilySymbol(Document document, string path, string typeName, IFamilyLoadOptions loadOptions)
        {
            return RevitContextUtilities.DoInRevitContextWithTransactionAsync(() =>
            {
                var loaded = document.LoadFamilySymbol(path, typeName, loadOptions, out FamilySymbol symbol);
                return new GenericDoableOperationResult<FamilySymbol> { OperationSucceeded = loaded, Return = symbol };
            }, document, $"Load {typeName}");
        }

        /// <summary>
        /// Reads the preview stored in the family file; the document is not touched.
        /// </summary>
        public static GenericDoableOperationResult<Image> GetThumbnail(Document document, string path)
        {
            try
            {
                var oleFile = new OLEStorageFile(path);
                return new GenericDoableOperationResult<Image>
                {
                    OperationSucceeded = oleFile.IsInit,
                    Return = oleFile.IsInit ? oleFile.ThumbnailImage.GetThumbnailImage() : null
                };
            }
            catch (Exception e)
            {
                return new GenericDoableOperationResult<Image> { OperationSucceeded = false, Exception = new AggregateException(e) };
            }
        }
    }
}
