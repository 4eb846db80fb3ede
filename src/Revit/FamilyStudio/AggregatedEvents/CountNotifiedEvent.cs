/*
 * Carries no data, so sending an instance is itself the whole signal.
 */
using Alreto.Revit.FamilyStudio.Arguments;
using Alreto.Revit.FamilyStudio.ViewModels;
using CommunityToolkit.Mvvm.Messaging;

namespace Alreto.Revit.FamilyStudio.AggregatedEvents
{
    public class CountNotifiedEvent
    {
    }
}
