/*
 * Lists the Family elements of the active Revit document held by RevitCentral, either all of them
 * or, when editableOnly is true, just those whose IsEditable is set, as a new list on each call.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Alreto.Common.RevitAPI;
using Alreto.Revit.FamilyStudio.Services;

namespace Alreto.Revit.FamilyStudio.RevitLayer
{
    class FamilyCollector : IFamilyCollectionService
    {
        public List<Family> GetAllFamilies(bool editableOnly = false)
        {
            FilteredElementCollector collector = new FilteredElementCollector(RevitCentral.Data.Doc);

            IEnumerable<Family> families = collector.OfClass(typeof(Family)).Cast<Family>();

            if (editableOnly is false)
                return families.ToList();

            return families.Where(f => f.IsEditable).ToList();
        }
    }
}
