/*
 * An abstract base for notifying centers that work on the collection of family view models,
 * holding the family, symbol, material, dialog and window services its subclasses use. It keeps no
 * collection of its own: NotifiableObject reads and writes the parent notifier's collection, so
 * every center built on the same parent shares one list. The constructor subscribes the instance
 * to the event aggregator.
 */
using System.Collections.ObjectModel;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Dialogs.Services;


namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    internal abstract class FamilyViewModelNotifyingCenter : NotifyingCenter<ObservableCollection<FamilyViewModel>>
    {
        protected readonly IFamilySymbolManagementService _familySymbolManager;
        protected readonly IFamilyManagementService _familyManager;
        protected readonly IEventAggregator _eventAggregator;
        protected readonly IPropertyNotifyingService<ObservableCollection<MaterialViewModel>> _materialNotifier;
        protected readonly IDialogService _dialogService;
        protected readonly IPropertyNotifyingService<ObservableCollection<FamilyViewModel>> _parentNotifier;
        protected readonly IFamilyVMConverter _familyVMFactory;
        protected readonly IWindowService _windowService;
        /// <summary>
        /// Defaults to true; this class only stores the flag and does not read it.
        /// </summary>
        public bool EditableOnly { get; set; } = true;

        /// <summary>
        /// Setting this replaces the parent's collection, which every center sharing that parent
        /// then sees.
        /// </summary>
        public override ObservableCollection<FamilyViewModel> NotifiableObject
        {
            get => _parentNotifier.NotifiableObject;
            set => _parentNotifier.NotifiableObject = value;
        }

        public FamilyViewModelNotifyingCenter(IPropertyNotifyingService<ObservableCollection<FamilyViewModel>> parentNotifier,
            IPropertyNotifyingService<ObservableCollection<MaterialViewModel>> materialNotifier,
            IFamilySymbolManagementService familySymbolManager, IFamilyManagementService familyManager,
            IEventAggregator eventAggregator, IFamilyVMConverter familyVMFactory, IDialogService dialogService,
            IWindowService windowService) : base(windowService, eventAggregator)
        {
            _familySymbolManager = familySymbolManager;
            _parentNotifier = parentNotifier;
            _familyManager = familyManager;
            _materialNotifier = materialNotifier;
            _eventAggregator = eventAggregator;
            _windowService = windowService;
            _familyVMFactory = familyVMFactory;
            // Subscribes during base construction, before any subclass constructor body runs.
            _eventAggregator.Subscribe(this);
            _dialogService = dialogService;
        }
    }
}
