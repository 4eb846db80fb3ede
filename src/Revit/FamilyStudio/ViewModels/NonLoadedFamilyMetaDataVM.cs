/*
 * Represents one family by its name and path, plus a collection of symbol view models, and keeps
 * an "all checked" flag in step with the symbols' check states. Setting FamilySymbols unhooks the
 * handler from the old symbols and hooks it to each new one. Each check change on a symbol then
 * recomputes IsAllChecked as whether every symbol is checked. CheckAll and UnCheckAll set every
 * symbol and do nothing while isUpdating is raised during that recomputation. Dispose unhooks the
 * symbols again.
 */
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    public class NonLoadedFamilyMetaDataVM : EventAggregatedObject
    {
        /// <summary>
        /// True only while FamilySymbol_IsCheckedChanged recomputes IsAllChecked.
        /// </summary>
        private bool isUpdating = false;

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private string _path;
        public string Path
        {
            get => _path;
            set => SetProperty(ref _path, value);
        }

        private bool _isAllChecked;
        public bool IsAllChecked
        {
            get => _isAllChecked;
            set
            {
                var oldValue = _isAllChecked;
                SetProperty(ref _isAllChecked, value);
                // Raises the event only on a real change, so setting the same value again fires
                // nothing.
                if (value != oldValue) IsCheckedChanged.Invoke(this, new());
            }
        }

        /// <summary>
        /// Computed from the symbols on each read; false when there are no symbols.
        /// </summary>
        public bool IsAnyChecked => FamilySymbols.Any(symbol => symbol.IsChecked);

        public event EventHandler? IsCheckedChanged;

        private ObservableCollection<NonLoadedFamilySymbolMetaDataVM> _familySymbols;
        public ObservableCollection<NonLoadedFamilySymbolMetaDataVM> FamilySymbols
        {
            get => _familySymbols;
            set
            {
                // Remove any possible memory leaks
                if (_familySymbols is not null)
                {
                    // All with a predicate that always returns true visits every element, so it
                    // works as a foreach here; the result is discarded.
                    _ = _familySymbols.All(fs =>
                    {
                        fs.IsCheckedChanged -= FamilySymbol_IsCheckedChanged;
                        return true;
                    });
                }

                SetProperty(ref _familySymbols, value);
                _ = FamilySymbols.All(fs =>
                {
                    fs.IsCheckedChanged += FamilySymbol_IsCheckedChanged;
                    return true;
                });
            }
        }

        public ICommand CheckAllCommand { get; }
        public ICommand UnCheckAllCommand { get; }

        public NonLoadedFamilyMetaDataVM(IEventAggregator eventAggregator) 
            : base(eventAggregator)
        {
            CheckAllCommand = new RelayCommand(CheckAll);
            UnCheckAllCommand = new RelayCommand(UnCheckAll);
            // Subscribing an empty handler keeps the event non-null for the Invoke in the
            // IsAllChecked setter, which has no null check.
            IsCheckedChanged += NonLoadedFamilyMetaDataVM_IsCheckedChanged;
        }

        private void NonLoadedFamilyMetaDataVM_IsCheckedChanged(object? sender, EventArgs e)
        {
        }

        private void CheckAll()
        {
            // Returns early while isUpdating is set, so a call made during the IsAllChecked
            // recomputation leaves the symbols unchanged.
            if (isUpdating)
            {
                return;
            }

            foreach (NonLoadedFamilySymbolMetaDataVM familySymbolMetaData in this.FamilySymbols)
            {
                // Each changed symbol raises its event, which recomputes IsAllChecked; the flag
                // becomes true when the last symbol is checked.
                familySymbolMetaData.IsChecked = true;
            }
        }

        private void UnCheckAll()
        {
            if(isUpdating)
            {
                return;
            }

            foreach(NonLoadedFamilySymbolMetaDataVM familySymbolMetaData in this.FamilySymbols)
            {
                familySymbolMetaData.IsChecked = false;
            }
        }

        protected override void OnDispose()
        {
            // Remove any possible memory leaks
            System.Linq.Enumerable.All(FamilySymbols, fs =>
            {
                fs.IsCheckedChanged -= FamilySymbol_IsCheckedChanged;
                return true;
            });
        }

        private void FamilySymbol_IsCheckedChanged(object? sender, EventArgs e)
        {
            isUpdating = true;
            // Example: with three symbols and two checked, checking the third makes All true, so
            // IsAllChecked flips to true; unchecking any one flips it back to false.
            IsAllChecked = FamilySymbols.All(symbol => symbol.IsChecked);
            isUpdating = false;
        }
    }
}
