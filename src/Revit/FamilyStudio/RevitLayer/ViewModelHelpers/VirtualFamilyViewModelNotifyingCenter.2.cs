using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Alreto.Common.DataAccess.RevitServices;
using Alreto.Common.DataAccess;
using Alreto.Common.Document.Interfaces;
using Alreto.Common.RevitAPI;
using Alreto.Common.Utilities.Extensions;
using Alreto.Common.WPFEssentials;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.ViewModels;

using Alreto.FamilyStudio.Exceptions;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Mappers.View;

namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers {
    internal class VirtualFamilyViewModelNotifyingCenter : FamilyViewModelNotifyingCenter {
        public override event EventHandler<ObservableCollection<FamilyViewModel>>? NotifiableObjectChanged;

        public VirtualFamilyViewModelNotifyingCenter(IPropertyNotifyingService<ObservableCollection<FamilyViewModel>> notifier, IPropertyNotifyingService<ObservableCollection<MaterialViewModel>> materialService, IEventAggregator eventAggregator, IRepository<IFamily, int> DBFamilyRepo, IDatabaseManager<(List<IFamily> sourceFamilies, List<IFamily> addTargetFamilies, List<IFamily> deleteTargetFamilies), object> databaseManager, IFamilySymbolManagementService familySymbolManager, IFamilyManagementService familyManager, IFamilyVMConverter familyVMFactory, IWindowService windowService, IDialogService dialogService)
            : base(notifier, materialService, familySymbolManager, familyManager, eventAggregator, familyVMFactory, dialogService, windowService) {
            _dbFamilyRepo = DBFamilyRepo;
            _databaseManager = databaseManager;
            databaseManager.DatabaseUpdatedEvent += FamilyDBManager_DatabaseUpdatedEvent;
        }

        private async void FamilyDBManager_DatabaseUpdatedEvent(object? sender, DBChangedEventArgs e) {
            // Filled inside the dispatcher call; the await ensures the ids are set before the
            // Removed event is raised.
            List<long> removedIds = new List<long>();
            await _windowService.BeginInvokeFromDispatcher(System.Windows.Threading.DispatcherPriority.Background, () => {
                removedIds = NotifiableObject.Where(f => f.Element.Type == RevitEntityType.Virtual).Select(vms => vms.Identifier).ToList();
                // The predicate always returns true, so All visits every entry; it serves only to
                // dispose the database-backed view models before they leave the collection.
                NotifiableObject.All(fvm => {
                    if(fvm.Element.Type == RevitEntityType.Virtual) {
                        fvm.Dispose();
                    }
                    return true;
                });
                NotifiableObject.RemoveAll(fvm => fvm.Element.Type == RevitEntityType.Virtual);
            });
            RaiseEventInUiThread(new FilteredFamilyViewModelModifiedEvent {
                CollectionChangedAction = CollectionChangedAction.Removed,
                FamilyViewModelsIds = removedIds
            });

            List<IFamily> families = GetFamilies();

            // Each add is dispatched and awaited on its own at Background priority, so the UI
            // stays responsive between items.
            foreach(IFamily family in families) {
                await _windowService.BeginInvokeFromDispatcher(System.Windows.Threading.DispatcherPriority.Background, () => NotifiableObject.Add(_familyVMFactory.ToFamilyViewModel(family)));
            }

            // Reports every database-backed entry now in the collection, which after the reload is
            // exactly the set just added.
            RaiseEventInUiThread(new FilteredFamilyViewModelModifiedEvent {
                CollectionChangedAction = CollectionChangedAction.Added,
                FamilyViewModelsIds = NotifiableObject.Where(f => f.Element.Type == RevitEntityType.Virtual).Select(vms => vms.Identifier).ToList()
            });

            // Listeners receive the same collection instance, not a copy.
            NotifiableObjectChanged?.Invoke(this, NotifiableObject);
        }

        private List<IFamily> GetFamilies() {
            // Compares versions as integers, so a family at "2023" is kept under host "2024" and
            // one at "2025" is dropped; int.Parse throws on a version that is not a plain number.
            return _dbFamilyRepo.GetAll()
                                .Where(f => int.Parse(f.Version) <= int.Parse(RevitCentral.Data.RevitVersion))
                                .ToList();
        }
        /// <summary>
        /// Runs on the caller's thread without the dispatcher and raises no events, so call it
        /// before listeners depend on the collection.
        /// </summary>
        public override void InitializeNotifiableObject() {
            List<IFamily> families = GetFamilies();

            NotifiableObject.All(fvm => {
                if(fvm.Element.Type == RevitEntityType.Virtual) {
                    fvm.Dispose();
                }
                return true;
            });
            NotifiableObject.RemoveAll(fvm => fvm.Element.Type == RevitEntityType.Virtual);
            foreach(IFamily family in families) {
                NotifiableObject.Add(_familyVMFactory.ToFamilyViewModel(family));
            }
        }

        /// <summary>
        /// Each Unpause adds another subscription, so pair it with a Pause; two Unpause calls in a
        /// row make the handler run twice per database change.
        /// </summary>
        public override void Pause() => _databaseManager.DatabaseUpdatedEvent -= FamilyDBManager_DatabaseUpdatedEvent;
        public override void Unpause() => _databaseManager.DatabaseUpdatedEvent += FamilyDBManager_DatabaseUpdatedEvent;
    }
}
