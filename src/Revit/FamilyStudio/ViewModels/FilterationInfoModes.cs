/*
 * States of the filtering info message, from no search clause to a filters batch.
 */
namespace Alreto.Revit.FamilyStudio.ViewModels
{
    public enum FilterationInfoModes
    {
        NoSearchClause,

        NoMatchingFamilies,

        XNumberOfFamiliesFound,

        EmptyFilters,

        FiltersBatch
    }
}
