/*
 * Event payload that pairs a CollectionChangedAction with a map from each family id to the list of
 * that family's symbol ids.
 */
using System.Collections.Generic;
using Alreto.Revit.FamilyStudio.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using Alreto.Revit.FamilyStudio.Models.Enum;

namespace Alreto.Revit.FamilyStudio.AggregatedEvents
{
    public class FamilySymbolModifiedEvent
    {
        public CollectionChangedAction CollectionChangedAction { get; set; }
        public Dictionary<long, List<long>> FamilyIdToFamilySymbolsId { get; set; }
    }
}
