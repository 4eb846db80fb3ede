/*
 * Extension helpers for one family type. PromptPlacement asks Revit, inside its API context, to
 * start interactive placement of the type. The lookups return placed instances matching both the
 * family name and the type name, in the active document or in its active view.
 */
using Autodesk.Revit.DB;
using Alreto.Common.RevitAPI;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions
{
    static internal class XFamilySymbol
    {
        public static Task<GenericDoableOperationResult> PromptPlacement(this FamilySymbol symbol)
        {
            return RevitContextUtilities.DoInRevitContextAsync(delegate
            {
                // Placement is only requested here and happens after this delegate returns, so
                // success means the request was posted, not that anything was placed.
                RevitCentral.Data.UiDoc.PostRequestForElementTypePlacement(symbol);

                return new GenericDoableOperationResult
                {
                    OperationSucceeded = true
                };

            });
        }

        public static GenericDoableOperationResult<List<Element>> GetElementsInProject(this FamilySymbol symbol)
        {
            return RevitContextUtilities.DoFunction(() =>
            {
                var collector = new FilteredElementCollector(RevitCentral.Data.Doc)
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(FamilyInstance))
                    .WhereParameterAsStringEquals(BuiltInParameter.ELEM_FAMILY_PARAM, symbol.FamilyName)
                    .WhereParameterAsStringEquals(BuiltInParameter.ELEM_TYPE_PARAM, symbol.Name);

                return new GenericDoableOperationResult<List<Element>>
                {
                    OperationSucceeded = true,
                    Return = collector.ToList()
                };
            });
        }

        public static GenericDoableOperationResult<List<Element>> GetElementsInCurrentView(this FamilySymbol symbol)
        {
            return RevitContextUtilities.DoFunction(() =>
            {
                // Without an active graphical view the result fails and carries no list.
                if (RevitCentral.Data.UiDoc.Application?.ActiveUIDocument?.ActiveGraphicalView is null)
                {
                    return new GenericDoableOperationResult<List<Element>>
                    {
                        OperationSucceeded = false
                    };
                }

                // Scoping the collector to the active view's id limits results to instances that
                // view contains.
                var collector = new FilteredElementCollector(RevitCentral.Data.Doc, RevitCentral.Data.UiApp.ActiveUIDocument.ActiveView.Id)
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(FamilyInstance))
                    .WhereParameterAsStringEquals(BuiltInParameter.ELEM_FAMILY_PARAM, symbol.FamilyName)
                    .WhereParameterAsStringEquals(BuiltInParameter.ELEM_TYPE_PARAM, symbol.Name);

                return new GenericDoableOperationResult<List<Element>>
                {
                    OperationSucceeded = true,
                    Return = collector.ToList()
                };
            });
        }

    }
}
