using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Revit.FamilyStudio.ViewModels;
using Autodesk.Revit.DB;

namespace Alreto.Revit.FamilyStudio.Services
{
    /// <summary>
    /// Revit asks these options when a family being loaded already exists; the user answers
    /// through the "Family Already Exists" dialog.
    /// </summary>
    public class FamilyStudioLoadingOptions : IFamilyLoadOptions
    {
        private readonly IDialogService _dialogService;
        private readonly IWindowService _windowService;
        private readonly FamilyLoadingViewModel _familyLoadingViewModel;

        public FamilyStudioLoadingOptions(IDialogService dialogService, IWindowService windowService, FamilyLoadingViewModel familyLoadingViewModel)
        {
            _dialogService = dialogService;
            _windowService = windowService;
            _familyLoadingViewModel = familyLoadingViewModel;
        }

        public bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues)
        {
            // The dialog service shows the dialog modally before its first await, so waiting here
            // does not block the answer.
            var result = _dialogService.OpenDialogAsync(_familyLoadingViewModel).GetAwaiter().GetResult();
            _windowService.BringBack();

            overwriteParameterValues = _familyLoadingViewModel.OverwriteParameterValues;
            return result == DialogResults.Yes;
        }

        public bool OnSharedFamilyFound(Autodesk.Revit.DB.Family sharedFamily, bool familyInUse, out FamilySource source, out bool overwriteParameterValues)
        {
            source = FamilySource.Family;
            return OnFamilyFound(familyInUse, out overwriteParameterValues);
        }
    }
}
