/*
 * Event payload that pairs a CollectionChangedAction with the affected DetailViewModel instances;
 * the sequence stays null unless the sender sets it.
 */
using System.Collections.Generic;
using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.Models.Enum;

namespace Alreto.Revit.FamilyStudio.AggregatedEvents
{
    internal class DetailViewModelsModifiedEvent
    {
        public CollectionChangedAction CollectionChangedAction { get; set; }

        public IEnumerable<DetailViewModel> DetailViewModels { get; set; }
    }
}
