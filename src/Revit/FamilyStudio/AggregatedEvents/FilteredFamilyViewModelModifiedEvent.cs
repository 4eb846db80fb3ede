/*
 * Event payload that pairs a CollectionChangedAction with family view model ids held as long
 * values; the list stays null until set.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;
using Alreto.Revit.FamilyStudio.Models.Enum;

namespace Alreto.Revit.FamilyStudio.AggregatedEvents
{
    public class FilteredFamilyViewModelModifiedEvent
    {
        public CollectionChangedAction CollectionChangedAction { get; set; }
        public System.Collections.Generic.List<long> FamilyViewModelsIds { get; set; }
    }
}
