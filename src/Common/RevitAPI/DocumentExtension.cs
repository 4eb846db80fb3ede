using Autodesk.Revit.DB;

namespace Alreto.Common.RevitAPI
{
    /// <summary>
    /// Where a document lives on this machine.
    /// </summary>
    internal static class DocumentExtension
    {
        /// <summary>
        /// The file the document was opened from or saved to; empty while it was never saved.
        /// </summary>
        public static string RetrieveLocalPath(this Document document)
        {
            return document?.PathName ?? string.Empty;
        }
    }
}
