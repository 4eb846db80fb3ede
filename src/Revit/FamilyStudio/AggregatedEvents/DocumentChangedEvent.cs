/*
 * Carries no data, so sending an instance is itself the whole signal.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace Alreto.Revit.FamilyStudio.AggregatedEvents
{
    public class DocumentChangedEvent
    {
    }
}
