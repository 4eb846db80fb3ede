/*
 * Copies shared settings between the configured database path and a CFG file the user picks, in
 * either direction. Export reads the configured file's non-empty lines and writes them under a
 * fixed file name in a chosen folder. Import reads a chosen file's lines and overwrites the
 * configured file with them. Both directions share one read helper and one write helper, each
 * guarded by its own one-slot semaphore, and report results through message boxes.
 */
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.Views.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Alreto.Revit.FamilyStudio.Services.SharedSettingsFile
{
    public class SharedSettingService
    {
        private readonly string _staticTxtSharedFilePath;
        /// <summary>
        /// Each semaphore starts with one slot, so one read and one write run at a time per
        /// instance. A write holds its slot while taking the read slot inside, always in that
        /// order.
        /// </summary>
        private readonly SemaphoreSlim _readSemaphore;
        private readonly SemaphoreSlim _writeSemaphore;
        private const string SharedSettingsIniFileName = "Family_And_View_Studio_Shared_Library.cfg";
        public SharedSettingService(IConfigurationManager configurationManager)
        {
            _staticTxtSharedFilePath = configurationManager != null ? configurationManager.FilePathDatabase : string.Empty;
            _readSemaphore = new SemaphoreSlim(1);
            _writeSemaphore = new SemaphoreSlim(1);
        }
        public async Task ExportToCfgAsync()
        {
            try
            {
                if (IsFileExist(_staticTxtSharedFilePath, "Shared Folder") == false) return;
                var lines = await ReadFileContentAsCollectionOfLines(_staticTxtSharedFilePath);
                if (lines == null) throw new Exception("Shared folder lines are null.");
                // Blank lines are dropped on read, so this fires when only blank lines exist or
                // the first remaining line is "[]". For example, a file holding "[]" shows "Shared
                // Folder is empty."
                if (lines.Any() == false || lines.FirstOrDefault() == null || string.IsNullOrEmpty(lines.First()) || lines.First() == "[]")
                {
                    MessageBoxDisplay.ShowSync("Shared Folder is empty.");
                    return;
                }
                var folderBrowserDialog = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog
                {
                    UseDescriptionForTitle = true,
                    Description = "Select the folder where the CFG file will be saved."
                };
                folderBrowserDialog.ShowDialog();
                // The dialog's return value is not checked; an empty selected path is treated as a
                // cancel.
                if (string.IsNullOrEmpty(folderBrowserDialog.SelectedPath)) return;
                var exportPath = folderBrowserDialog.SelectedPath;
                // The write helper opens with FileMode.Create, so an existing file of this name in
                // the chosen folder is replaced.
                var filePath = Path.Combine(exportPath, SharedSettingsIniFileName);
                await WriteContentToPath(filePath, lines);
                await MessageBoxDisplay.ShowAsync($"Settings were successfully saved at the path:\n{filePath}", "Save Settings", MessageBoxButton.OKCancel, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Success, AlretoMessageBoxOptions.Ok);
            }
            catch (Exception ex)
            {
                // Logging and then rethrowing with a bare throw keeps the original stack trace for
                // the caller.
                Console.WriteLine(ex);
                throw;
            }
        }

        public async Task ImportFromCfgAsync()
        {
            try
            {
                var importFileDialog = new Ookii.Dialogs.Wpf.VistaOpenFileDialog
                {
                    Filter = FilterIniFiles,
                    CheckFileExists = true,
                    Title = FileDialogTitle,
                    Multiselect = false
                };
                importFileDialog.ShowDialog();
                if (string.IsNullOrEmpty(importFileDialog.FileName)) return;
                var filePath = importFileDialog.FileName;
                // A zero-length file shows "Settings File is empty." and stops. A file holding
                // only blank lines passes here and is caught by the check below.
                if (IsFileExist(filePath, "Settings File") == false) return;
                List<string> lines = await ReadFileContentAsCollectionOfLines(filePath);
                if (lines == null) throw new Exception("Shared folder lines are null.");
                // A file without lines only triggers a warning; the shared settings file is left
                // as it is.
                if (lines.Any() == false)
                {
                    await MessageBoxDisplay.ShowAsync("Can't find shared folders to save.", "Default", MessageBoxButton.OKCancel, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Warning, AlretoMessageBoxOptions.Ok);
                    return;
                }
                // Replaces the whole content of the configured file with the imported lines.
                await WriteContentToPath(_staticTxtSharedFilePath, lines);
                await MessageBoxDisplay.ShowAsync($"The settings file has been successfully uploaded.", "Load Settings", MessageBoxButton.OKCancel, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Success, AlretoMessageBoxOptions.Ok);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        private async Task WriteContentToPath(string filePath, List<string> content)
        {
            await _writeSemaphore.WaitAsync();
            try
            {
                await ReadFileContentAsCollectionOfLines(filePath);
                // Create truncates an existing file, and FileShare.None keeps other openers out
                // until the writer is disposed.
                using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 32768, true);
                using var streamWriter = new StreamWriter(fileStream);
                foreach (var line in content.Where(line => line is not null))
                {
                    // Each line is followed by the writer's newline. For example, read lines "a"
                    // and "b" are written as "a", newline, "b", newline.
                    await streamWriter.WriteLineAsync(line.ToCharArray());
                }

            }
            finally
            {
                _writeSemaphore.Release();
            }
        }

        private async Task<List<string>> ReadFileContentAsCollectionOfLines(string filePath)
        {
            await _readSemaphore.WaitAsync();
            try
            {
                // OpenOrCreate makes a missing file empty instead of failing, and the read then
                // returns an empty list.
                using var fileStream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read, 32768, true);
                using var streamReader = new StreamReader(fileStream);
                // ToList reads every line before the reader and stream are disposed. Returning the
                // lazy sequence would read from a closed reader.
                return IterateThroughFileLines(streamReader).ToList();
            }
            finally
            {
                _readSemaphore.Release();
            }
        }
        private static bool IsFileExist(string filePath, string fileNameForMessageBox = "")
        {
            if (File.Exists(filePath) == false) return false;
            var fileInfo = new FileInfo(filePath);
            // A missing file returns false with no message; only an existing zero-length file
            // shows one.
            if (fileInfo.Length > 0) return true;
            MessageBoxDisplay.ShowSync($"{fileNameForMessageBox} is empty.");
            return false;
        }
        private static IEnumerable<string> IterateThroughFileLines(TextReader streamReader)
        {
            // The property pattern ends the loop when ReadLine returns null at end of stream.
            // Empty lines are skipped, so "a", "", "b" yields "a" and "b".
            while (streamReader.ReadLine() is { } line)
            {
                if (string.IsNullOrEmpty(line) == false)
                {
                    yield return line;
                }
            }
        }
        /// <summary>
        /// The first filter shows only .cfg files and the second shows all files.
        /// </summary>
        private const string FilterIniFiles = "CFG files (*.cfg)|*.cfg|All files (*.*)|*.*";
        private const string FileDialogTitle = "Select CFG Shared Folder Settings File";
    }
}
