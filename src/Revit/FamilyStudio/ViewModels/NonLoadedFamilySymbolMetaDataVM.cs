/*
 * Holds a family symbol's name, path and check state, and raises IsCheckedChanged whenever
 * IsChecked actually changes. NonLoadedFamilyMetaDataVM listens to that event to keep its
 * all-checked flag current.
 */
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using System;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    public class NonLoadedFamilySymbolMetaDataVM : EventAggregatedObject
    {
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

        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set 
            {
                var oldValue = _isChecked;
                SetProperty(ref _isChecked, value);
                // Fires only when the value differs from the old one; the Invoke has no null check
                // and relies on the handler the constructor subscribes.
                if(value != oldValue) IsCheckedChanged.Invoke(this, new());
            }
        }

        public event EventHandler? IsCheckedChanged;

        public NonLoadedFamilySymbolMetaDataVM(IEventAggregator eventAggregator) 
            : base(eventAggregator) 
        {
            // The empty handler guarantees at least one subscriber, so the event is never null
            // when IsChecked raises it.
            this.IsCheckedChanged += NonLoadedFamilySymbolMetaDataVM_IsCheckedChanged;
        }

        private void NonLoadedFamilySymbolMetaDataVM_IsCheckedChanged(object? sender, EventArgs e)
        {
        }

        protected override void OnDispose()
        {
        }
    }
}
