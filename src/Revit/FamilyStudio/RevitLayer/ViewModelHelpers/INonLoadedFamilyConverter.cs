/*
 * Converts family view models into a list of non-loaded family metadata view models.
 */
using Alreto.Revit.FamilyStudio.ViewModels;

namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    public interface INonLoadedFamilyConverter
    {
        List<NonLoadedFamilyMetaDataVM> Convert(IEnumerable<FamilyViewModel> families);
    }
}
