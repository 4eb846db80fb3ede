/*
 * Modes of the details panel: active, varies, closed or empty.
 */
namespace Alreto.Revit.FamilyStudio.ViewModels
{
    public enum DetailsViewModes
    {
        Active,


        Varies,


        Closed,

        Empty
    }
}
