using System.Collections.Generic;
using Alreto.Revit.FamilyStudio.Models.Base;
using Alreto.Revit.FamilyStudio.Models.Filtration;
using Alreto.Revit.FamilyStudio.Services.Filtration.Families;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    /// <summary>
    /// A family view model as the family filtration sees it: the same family, sharing the wrapped
    /// view model's name, tags, types and metadata, plus the criteria and visibility filters that
    /// the last search found it passing.
    /// </summary>
    public class FilterableFamilyViewModel : FamilyViewModel, IBaseElement
    {
        public FilterableFamilyViewModel(FamilyViewModel familyViewModel)
            : base(familyViewModel.EventAggregator, familyViewModel.FamilyManager, familyViewModel.FamilySymbolManager,
                familyViewModel.FamilyFactory, familyViewModel.DialogService, familyViewModel.WindowService,
                familyViewModel.DispatcherService, familyViewModel.ProgressServiceLocator, familyViewModel.RevitWorkerService,
                familyViewModel.ThumbnailCacher, familyViewModel.Element)
        {
            Name = familyViewModel.Name;
            Tags = familyViewModel.Tags;
            Property = familyViewModel.Property;
            Metadata = familyViewModel.Metadata;
            // The wrapped view model handles the family's events on the shared types; the
            // filtration view model rebuilds the wrappers when it raises the filtered ones.
            UnSubscribeFromEventSystem();
        }

        public List<CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>> CriteriaFilters { get; set; } = new();

        public List<CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>> VisibilityFilters { get; set; } = new();

        /// <summary>
        /// The types and metadata belong to the wrapped view model, so only this wrapper leaves
        /// the event system.
        /// </summary>
        public override void UnSubscribeFromEventSystem() => EventAggregator.Unsubscribe(this);
    }
}
