/*
 * Event payload for a toggle identified by a Guid, with its active state before and after.
 */
using System;
using Alreto.Revit.FamilyStudio.ViewModels;
using CommunityToolkit.Mvvm.Messaging;

namespace Alreto.Revit.FamilyStudio.AggregatedEvents
{
    public class CriteriaToggledEvent
    {
        public Guid Guid { get; set; }

        public bool ActivityBefore { get; set; }

        public bool ActivityAfter { get; set; }
    }
}
