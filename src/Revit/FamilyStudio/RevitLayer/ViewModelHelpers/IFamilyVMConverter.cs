using Autodesk.Revit.DB;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.ViewModels;

namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    /// <summary>
    /// Interface providing easy conversions from revit family elements to family view models
    /// </summary>
    public interface IFamilyVMConverter
    {
        /// <summary>
        /// Creates and transposes new family view model from FamilySymbol revit element, settings its needed fields 
        /// </summary>
        /// <param name="familySymbol">Parameter for conversion</param>
        /// <returns>New family view model</returns>
        FamilySymbolViewModel ToFamilyTypeViewModel(FamilySymbol familySymbol);
        /// <summary>
        /// Creates and transposes new revit parameters from existing family symbol view model, settings its needed fields
        /// </summary>
        /// <param name="familySymbol">View model family symbol</param>
        /// <returns>List of revit type parameters</returns>
        List<ParameterViewModel> GetParameterViewModels(FamilySymbolViewModel familySymbol);
        
        
        /// <summary>
        /// Creates and transposes new family view model from Family revit element, settings its needed fields
        /// </summary>
        /// <param name="family">Parameter for conversion</param>
        /// <returns>New family view model</returns>
        FamilyViewModel ToFamilyViewModel(Family family);
        
        /// <summary>
        /// Creates and transposes new family view model from FamilySymbol revit element, settings its needed fields 
        /// </summary>
        /// <param name="familySymbol">Parameter for conversion</param>
        /// <returns>New family view model</returns>
        FamilySymbolViewModel ToFamilyTypeViewModel(IFamilySymbol familySymbol);
        /// <summary>
        /// Creates and transposes new parameter view model from an existing parameter, settings its needed fields
        /// </summary>
        /// <param name="parameter">Parameter for conversion</param>
        /// <returns>New parameter view model</returns>
        ParameterViewModel ToParameterViewModel(IParameter parameter);
        /// <summary>
        /// Creates and transposes new family view model from Family revit element, settings its needed fields
        /// </summary>
        /// <param name="family">Parameter for conversion</param>
        /// <returns>New family view model</returns>
        FamilyViewModel ToFamilyViewModel(IFamily family);
    }
}
