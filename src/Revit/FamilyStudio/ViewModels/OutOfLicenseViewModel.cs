/*
 * Backs the demonstration-version limitation dialog, whose only command opens a mail link with a
 * prefilled help subject.
 */
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.Extendables;
using Serilog;
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    public class OutOfLicenseViewModel : DialogViewModelBase
    {
        public ICommand ShowMailCommand { get; set; }
        public OutOfLicenseViewModel()
        : base("Demonstration Version integration Limitation")
        {
            ShowMailCommand = new RelayCommand(ShowMail);
        }

        public void ShowMail()
        {
            try
            {
                // Passes the mailto URI to the system's default mail handler; any failure to start
                // it is logged with the static Serilog logger and swallowed.
                Process.Start("Mailto:support@studio-vendor.example?Subject=Family Studio Demonstration Version Help");
            }
            catch (Exception e)
            {
                Log.Error(e, "Error on OutOfLicenseViewModel");
            }
        }
    }
}
