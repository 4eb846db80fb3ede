/*
 * Event payload with a SearchViewModel and a MainViewModelState; both are internal, so only this
 * assembly can set or read them.
 */
using Alreto.Revit.FamilyStudio.ViewModels;

namespace Alreto.Revit.FamilyStudio.AggregatedEvents
{
    public class ReturnToHomeEvent
    {
        internal SearchViewModel SearchViewModel { get; set; }
        internal MainViewModelState State { get; set; }
    }
}
