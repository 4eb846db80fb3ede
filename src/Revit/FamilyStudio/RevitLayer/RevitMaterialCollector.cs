/*
 * Collects the material elements of the active Revit document inside the Revit API context and
 * returns them as a successful result.
 */
using Autodesk.Revit.DB;
using Alreto.Common.RevitExtender;
using Alreto.Common.RevitAPI;
using Alreto.Revit.FamilyStudio.Services;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB.Events;

namespace Alreto.Revit.FamilyStudio.RevitLayer
{
    internal class RevitMaterialCollector : IMaterialCollector
    {
        public Task<GenericDoableOperationResult<System.Collections.Generic.List<Element>>> GetMaterial()
        {
            return RevitContextUtilities.DoInRevitContextAsync(() =>
            {
                // WhereElementIsNotElementType keeps only non-type elements before the
                // OST_Materials category filter is applied. A document with no materials yields an
                // empty list that is still marked successful.
                var materials = new FilteredElementCollector(RevitCentral.Data.Doc).WhereElementIsNotElementType()
                    .OfCategory(BuiltInCategory.OST_Materials).Cast<Element>().ToList();

                return new GenericDoableOperationResult<System.Collections.Generic.List<Element>>()
                {
                    OperationSucceeded = true,
                    Return = materials,
                };
            });
        }
    }
}
