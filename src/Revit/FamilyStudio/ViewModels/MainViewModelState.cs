/*
 * Main view model state: Intro or Active.
 */
namespace Alreto.Revit.FamilyStudio.ViewModels
{
    public enum MainViewModelState
    {
        Intro,

        Active
    }
}
