/*
 * Turns family view models for families that are not loaded in the model into checklist metadata
 * view models, one per family, each with a child entry per family type.
 */
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Revit.FamilyStudio.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    public class NonLoadedFamilyMetadataConverter : INonLoadedFamilyConverter
    {
        readonly IEventAggregator _eventAggregator;

        public NonLoadedFamilyMetadataConverter(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public List<NonLoadedFamilyMetaDataVM> Convert(IEnumerable<FamilyViewModel> families)
        {
            var nonLoadedFamilies = new List<NonLoadedFamilyMetaDataVM>();
            foreach (FamilyViewModel family in families)
            {
                // Only families whose element type is Virtual are converted and others are
                // skipped, so input with none of them yields an empty list.
                if (family.Element.Type == Abstract.RevitEntityType.Virtual)
                {
                    // Each type becomes a checked entry that carries the family's path; a virtual
                    // family with three types gives one entry with three checked symbols.
                    var familysymbols = family.Property.FamilyTypes.Select(type =>
                    new NonLoadedFamilySymbolMetaDataVM(_eventAggregator)
                    {
                        Name = type.Name,
                        Path = family.Element.Path,
                        IsChecked = true
                    }).ToList();

                    // IsAllChecked starts true to match the symbols above, which are all created
                    // checked.
                    var nonLoadedFamily = new NonLoadedFamilyMetaDataVM(_eventAggregator)
                    {
                        Name = family.Name,
                        Path = family.Element.Path,
                        FamilySymbols = new ObservableCollection<NonLoadedFamilySymbolMetaDataVM>(familysymbols),
                        IsAllChecked = true,
                    };
                    nonLoadedFamilies.Add(nonLoadedFamily);
                }
            }
            return nonLoadedFamilies;
        }
    }
}
