/*
 * Event payload carrying a SearchViewModel together with an OutOfDemoMode value for a demo screen
 * request.
 */
using Alreto.Revit.FamilyStudio.Arguments;
using Alreto.Revit.FamilyStudio.ViewModels;
using CommunityToolkit.Mvvm.Messaging;

namespace Alreto.Revit.FamilyStudio.AggregatedEvents
{
    public class RequestDemoScreenEvent
    {
        public SearchViewModel SearchViewModel { get; set; }
        public OutOfDemoMode OutOfDemoMode { get; set; }
    }
}
