/*
 * Prints a set of views to file through Revit's PrintManager, using settings from a
 * PrintingSettingsProvider. The async entry point runs in Revit context with a transaction and
 * opens a subtransaction. That subtransaction is rolled back after the print is submitted, so the
 * saved view sheet set and print setting do not stay in the document. Before submitting, the
 * output folder is written to a printer's registry key under the current user when that key
 * exists.
 */
using Autodesk.Revit.DB;
using Alreto.Common.RevitExtender;
using Microsoft.Win32;
using RevitCentral.AdUsi.Revit;
using RevitCentral;
using System.IO;
using System.Threading.Tasks;

namespace Alreto.Common.RevitAPI.Extensions
{
    internal static class XPrintManager
    {
        public static async Task<GenericDoableOperationResult<bool>> PrintWithSettingsAsync(this PrintManager manager, ViewSet set, PrintingSettingsProvider printSetingsProvider)
        {
            return await RevitContextUtilities.DoInRevitContextWithTransactionAsync(() =>
            {
                var result = InternalPrintWithSettings(manager, set, printSetingsProvider);

                return result;
            }, Data.Doc, TransactionNames.PrintWithSettingsName);
        }

        /// <summary>
        /// If the registry key is missing, the print is still submitted and the registry is left as
        /// it was.
        /// </summary>
        public static bool ConfigurePDFRegistryAndPrint(PrintManager printManager, string folderPath)
        {
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PDF24\Services\Alreto_PDF_Printer", true))
            {
                if (regKey != null)
                {
                    regKey.SetValue("AutoSaveDir", folderPath, RegistryValueKind.String);
                }
            }
            var res= printManager.SubmitPrint();
            return res;
        }

        static GenericDoableOperationResult<bool> InternalPrintWithSettings(PrintManager manager, ViewSet set, PrintingSettingsProvider printSetingsProvider)
        {
            using (SubTransaction trans = new(Data.Doc))
            {
                trans.Start();

                bool pdfPrinted = TryPrintWithSettings(manager, set, printSetingsProvider);

                trans.RollBack();

                // OperationSucceeded is always true here; whether the print was submitted is
                // carried in Return.
                return new GenericDoableOperationResult<bool>
                {
                    Return = pdfPrinted,
                    OperationSucceeded = true
                };
            }
        }

        static bool TryPrintWithSettings(PrintManager printManager, ViewSet set, PrintingSettingsProvider printSetingsProvider)
        {
            // Select makes the print use the views saved in the view sheet set instead of the
            // current view.
            printManager.PrintRange = PrintRange.Select;
            var viewSheetSetting = printManager.ViewSheetSetting;
            viewSheetSetting.CurrentViewSheetSet.Views = set;
            SaveViewSheetSet(viewSheetSetting);
            ConfigurePrinterManagerWithPrinterSettings(printManager, printSetingsProvider);

            // CombinedFile is read after the provider has configured the manager, and a leftover
            // combined file at the target path is deleted before printing.
            var fileExists = File.Exists(printSetingsProvider.GetFullPathOfCombinedFile());

            if (printManager.CombinedFile && fileExists)
            {
                File.Delete(printSetingsProvider.GetFullPathOfCombinedFile());
            }

            return ConfigurePDFRegistryAndPrint(printManager, printSetingsProvider.FolderName);
        }

        static void ConfigurePrinterManagerWithPrinterSettings(PrintManager manager, PrintingSettingsProvider printSetingsProvider)
        {
            manager.PrintToFile = true;
            // Switching to the in-session setting first means the provider edits unsaved settings,
            // which are then saved under a fixed name and applied.
            manager.PrintSetup.CurrentPrintSetting = manager.PrintSetup.InSession;
            printSetingsProvider.ConfigurePrinterManagerToCurrentSettings(manager);

            manager.PrintSetup.CurrentPrintSetting = manager.PrintSetup.CurrentPrintSetting;
            manager.PrintSetup.SaveAs("temp setting");
            manager.Apply();
        }

        static bool SaveViewSheetSet(ViewSheetSetting viewSheetSetting)
        {
            // A GUID in the name keeps each saved set from colliding with an existing set name.
            return viewSheetSetting.SaveAs("AlretoPrintTempSetting" + System.Guid.NewGuid().ToString());
        }
    }
}
