using System.Collections.ObjectModel;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    /// <summary>
    /// What the detail pane shows of a family: its types, the selected type, its category, whether
    /// it is loaded in the project and the units it is written in.
    /// </summary>
    public class FamilyPropertyViewModel : EventAggregatedObject
    {
        private ObservableCollection<FamilySymbolViewModel> _familyTypes = new();
        private FamilySymbolViewModel _selectedFamilySymbolVM;
        private string _category;
        private bool _loadedContent;
        private string _units;

        public FamilyPropertyViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }

        public ObservableCollection<FamilySymbolViewModel> FamilyTypes
        {
            get => _familyTypes;
            set => SetProperty(ref _familyTypes, value);
        }

        public FamilySymbolViewModel SelectedFamilySymbolVM
        {
            get => _selectedFamilySymbolVM;
            set => SetProperty(ref _selectedFamilySymbolVM, value);
        }

        public string Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        public bool LoadedContent
        {
            get => _loadedContent;
            set => SetProperty(ref _loadedContent, value);
        }

        public string Units
        {
            get => _units;
            set => SetProperty(ref _units, value);
        }

        protected override void OnDispose()
        {
        }
    }
}
