/*
 * Contract for listing Revit families, optionally only the editable ones.
 */
using Autodesk.Revit.DB;

namespace Alreto.Revit.FamilyStudio.Services
{
    interface IFamilyCollectionService
    {
        List<Autodesk.Revit.DB.Family> GetAllFamilies(bool editableOnly = false);
    }
}
