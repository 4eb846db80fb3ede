using System.Windows.Input;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.Extendables;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    /// <summary>
    /// Asks what to do when a family being loaded is already in the project: overwrite the
    /// existing version and its parameter values, keep the parameter values, or cancel the load.
    /// </summary>
    public class FamilyLoadingViewModel : DialogViewModelBase
    {
        public FamilyLoadingViewModel(string title) : base(title)
        {
            OverwriteCommand = new RelayCommand<IDialogWindow>(w => Choose(w, true));
            KeepParameterValuesCommand = new RelayCommand<IDialogWindow>(w => Choose(w, false));
            CloseCommand = new RelayCommand<IDialogWindow>(w => CloseDialogWithResult(w, DialogResults.Cancel));
        }

        public string FamilyName { get; set; }

        public bool OverwriteParameterValues { get; private set; }

        public ICommand OverwriteCommand { get; }

        public ICommand KeepParameterValuesCommand { get; }

        public ICommand CloseCommand { get; }

        private void Choose(IDialogWindow window, bool overwriteParameterValues)
        {
            OverwriteParameterValues = overwriteParameterValues;
            CloseDialogWithResult(window, DialogResults.Yes);
        }
    }
}
