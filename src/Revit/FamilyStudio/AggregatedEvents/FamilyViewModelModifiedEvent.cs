/*
 * Event payload that pairs a CollectionChangedAction with a list of family view model ids held as
 * long values; the list stays null until it is assigned.
 */
using Alreto.Revit.FamilyStudio.Arguments;
using Alreto.Revit.FamilyStudio.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;
using Alreto.Revit.FamilyStudio.Models.Enum;

namespace Alreto.Revit.FamilyStudio.AggregatedEvents
{
    public class FamilyViewModelModifiedEvent
    {
        public CollectionChangedAction CollectionChangedAction { get; set; }
        public System.Collections.Generic.List<long> FamilyViewModelsIds { get; set; }
    }
}
