/*
 * Event payload that pairs a CollectionChangedAction with the integer ids of detail view models;
 * the id sequence has no default, so it stays null unless set.
 */
using System.Collections.Generic;
using Alreto.Revit.FamilyStudio.Arguments;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.ViewModels;
using CommunityToolkit.Mvvm.Messaging;

namespace Alreto.Revit.FamilyStudio.AggregatedEvents
{
    internal class DetailViewModelsDeletedEvent
    {
        public CollectionChangedAction CollectionChangedAction { get; set; }

        public IEnumerable<int> DetailViewModelsIds { get; set; }
    }
}
