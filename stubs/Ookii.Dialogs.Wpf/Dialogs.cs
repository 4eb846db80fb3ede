// Stand-in for Ookii.Dialogs.Wpf, written for this project from the add-in's calls; not the original library.
// The add-in sets CheckFileExists, CheckPathExists, Filter, FilterIndex, Title, Multiselect on VistaOpenFileDialog and
// reads ShowDialog(), FileName, FileNames; on VistaFolderBrowserDialog it sets Description, UseDescriptionForTitle and
// reads ShowDialog() and SelectedPath. The dialogs are shown with WPF's Microsoft.Win32.OpenFileDialog and Windows
// Forms' FolderBrowserDialog.
using System;
using System.Windows;
using System.Windows.Interop;
using WinForms = System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    /// <summary>Open-file dialog. Cancelling leaves FileName and FileNames as they were.</summary>
    public class VistaOpenFileDialog
    {
        private string[] _fileNames = new string[0];

        public bool AddExtension { get; set; } = true;
        public bool CheckFileExists { get; set; } = true;
        public bool CheckPathExists { get; set; } = true;
        public string DefaultExt { get; set; } = string.Empty;
        public bool DereferenceLinks { get; set; } = true;
        public string Filter { get; set; } = string.Empty;
        /// <summary>1-based index of the filter selected first (0 is taken as the first filter).</summary>
        public int FilterIndex { get; set; } = 1;
        public string InitialDirectory { get; set; } = string.Empty;
        public bool Multiselect { get; set; }
        public bool ReadOnlyChecked { get; set; }
        public bool RestoreDirectory { get; set; }
        public bool ShowReadOnly { get; set; }
        public string Title { get; set; } = string.Empty;
        public bool ValidateNames { get; set; } = true;

        /// <summary>The first selected file, or the initial file name before the dialog is shown.</summary>
        public string FileName
        {
            get => _fileNames.Length > 0 ? _fileNames[0] : string.Empty;
            set => _fileNames = string.IsNullOrEmpty(value) ? new string[0] : new[] { value };
        }

        /// <summary>All selected files (a copy); empty when none.</summary>
        public string[] FileNames => (string[])_fileNames.Clone();

        public event System.ComponentModel.CancelEventHandler FileOk;

        public bool? ShowDialog() => ShowDialog(null);

        public bool? ShowDialog(Window owner)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                AddExtension = AddExtension,
                CheckFileExists = CheckFileExists,
                CheckPathExists = CheckPathExists,
                DefaultExt = DefaultExt ?? string.Empty,
                DereferenceLinks = DereferenceLinks,
                Filter = Filter ?? string.Empty,
                FilterIndex = FilterIndex < 1 ? 1 : FilterIndex,
                InitialDirectory = InitialDirectory ?? string.Empty,
                Multiselect = Multiselect,
                ReadOnlyChecked = ReadOnlyChecked,
                RestoreDirectory = RestoreDirectory,
                ShowReadOnly = ShowReadOnly,
                Title = Title ?? string.Empty,
                ValidateNames = ValidateNames,
                FileName = FileName,
            };
            if (FileOk != null)
                dialog.FileOk += (s, e) => FileOk(this, e);

            var result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
            if (result == true)
            {
                _fileNames = dialog.FileNames ?? new string[0];
                FilterIndex = dialog.FilterIndex;
                ReadOnlyChecked = dialog.ReadOnlyChecked;
            }
            return result;
        }

        public void Reset()
        {
            var fresh = new VistaOpenFileDialog();
            AddExtension = fresh.AddExtension;
            CheckFileExists = fresh.CheckFileExists;
            CheckPathExists = fresh.CheckPathExists;
            DefaultExt = fresh.DefaultExt;
            DereferenceLinks = fresh.DereferenceLinks;
            Filter = fresh.Filter;
            FilterIndex = fresh.FilterIndex;
            InitialDirectory = fresh.InitialDirectory;
            Multiselect = fresh.Multiselect;
            ReadOnlyChecked = fresh.ReadOnlyChecked;
            RestoreDirectory = fresh.RestoreDirectory;
            ShowReadOnly = fresh.ShowReadOnly;
            Title = fresh.Title;
            ValidateNames = fresh.ValidateNames;
            _fileNames = new string[0];
        }
    }

    /// <summary>Folder picker. Cancelling leaves SelectedPath as it was (empty unless set before).</summary>
    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Asks for Description to be the window title. The Windows Forms folder dialog of .NET Framework has no title
        /// of its own, so Description is shown as its text in both cases.
        /// </summary>
        public bool UseDescriptionForTitle { get; set; }

        public Environment.SpecialFolder RootFolder { get; set; } = Environment.SpecialFolder.Desktop;

        public string SelectedPath { get; set; } = string.Empty;

        public bool ShowNewFolderButton { get; set; } = true;

        public bool? ShowDialog() => ShowDialog(null);

        public bool? ShowDialog(Window owner)
        {
            using (var dialog = new WinForms.FolderBrowserDialog
            {
                Description = Description ?? string.Empty,
                RootFolder = RootFolder,
                SelectedPath = SelectedPath ?? string.Empty,
                ShowNewFolderButton = ShowNewFolderButton,
            })
            {
                var ownerWindow = owner ?? ActiveWindow();
                var result = ownerWindow != null
                    ? dialog.ShowDialog(new Win32Owner(new WindowInteropHelper(ownerWindow).Handle))
                    : dialog.ShowDialog();
                if (result != WinForms.DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }

        public void Reset()
        {
            Description = string.Empty;
            UseDescriptionForTitle = false;
            RootFolder = Environment.SpecialFolder.Desktop;
            SelectedPath = string.Empty;
            ShowNewFolderButton = true;
        }

        private static Window ActiveWindow()
        {
            var app = Application.Current;
            if (app == null)
                return null;
            foreach (Window window in app.Windows)
            {
                if (window.IsActive)
                    return window;
            }
            return null;
        }

        private sealed class Win32Owner : WinForms.IWin32Window
        {
            public Win32Owner(IntPtr handle) => Handle = handle;

            public IntPtr Handle { get; }
        }
    }
}
