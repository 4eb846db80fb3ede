/*
 * Copies the documents currently open in the Revit application into a new list, so later opening
 * or closing of documents does not change what the caller holds.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions
{
    internal static class XApp
    {
        public static List<Document> GetCurrentDocuments(this Application app)
        {
            var result = new List<Autodesk.Revit.DB.Document>();
            foreach (Document document in app.Documents)
            {
                result.Add(document);
            }
            return result;
        }
    }
}
