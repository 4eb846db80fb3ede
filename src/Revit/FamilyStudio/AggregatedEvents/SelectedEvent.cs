/*
 * Event payload that names a FamilyViewModel and carries a Selected flag for it.
 */
using Alreto.Revit.FamilyStudio.Arguments;
using Alreto.Revit.FamilyStudio.ViewModels;
using CommunityToolkit.Mvvm.Messaging;

namespace Alreto.Revit.FamilyStudio.AggregatedEvents
{
    public class SelectedEvent
    {
        public FamilyViewModel TargetFamilyView { get; set; }
        public bool Selected { get; set; }
    }
}
