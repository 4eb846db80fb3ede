/*
 * Backs the "Badge Limitation" dialog with a command that closes it as Cancel and a command that
 * opens a mail link with a prefilled subject.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.Extendables;
using Serilog;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    public class OutOfBadgeBoundaryLimitViewModel : DialogViewModelBase
    {
        public ICommand CloseCommand { get; set; }
        public ICommand ShowMailCommand { get; set; }

        public OutOfBadgeBoundaryLimitViewModel() : base("Badge Limitation")
        {
            CloseCommand = new RelayCommand<IDialogWindow>(window => CloseDialogWithResult(window, DialogResults.Cancel));
            ShowMailCommand = new RelayCommand(ShowMail);
        }

        public void ShowMail()
        {
            try
            {
                // Starting a mailto URI hands it to the system's default mail handler; if that
                // fails, the error is logged through the static Serilog logger and not rethrown.
                Process.Start("Mailto:support@studio-vendor.example?Subject=Family Studio Badge Limitation");
            }
            catch (Exception e)
            {
                Log.Error(e, "Error on OutOfBadgeBoundaryLimitViewModel");
            }
        }
    }
}
