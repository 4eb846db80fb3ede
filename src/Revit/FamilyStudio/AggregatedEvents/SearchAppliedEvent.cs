using Alreto.Revit.FamilyStudio.Arguments;
using Alreto.Revit.FamilyStudio.ViewModels;
using CommunityToolkit.Mvvm.Messaging;

namespace Alreto.Revit.FamilyStudio.AggregatedEvents
{
    public class SearchAppliedEvent
    {
        /// <summary>
        /// Represents search view model which has to display the current state of search(search value, current filter ribbon items state etc)
        /// </summary>
        public SearchViewModel SearchViewModel { get; set; }
        /// <summary>
        /// State is internal, so only this assembly can read or set it, while SearchViewModel stays
        /// public.
        /// </summary>
        internal MainViewModelState State { get; set; }
    }
}
