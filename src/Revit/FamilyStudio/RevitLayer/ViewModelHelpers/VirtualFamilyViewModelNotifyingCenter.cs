/*
 * Keeps the shared family view model collection in step with the database families whose element
 * type is virtual. On each database update, the virtual view models are disposed and removed on
 * the UI dispatcher and a Removed event lists their identifiers. The stored families up to the
 * running Revit version are then rebuilt as view models, an Added event follows, and
 * NotifiableObjectChanged fires last. InitializeNotifiableObject does the same rebuild directly,
 * without raising events, while Pause and Unpause detach and reattach the update subscription.
 */
using Alreto.Common.RevitAPI;
using Alreto.Common.Utilities.Extensions;
using Alreto.Common.WPFEssentials;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    internal class VirtualFamilyViewModelNotifyingCenter : FamilyViewModelNotifyingCenter
    {
        private readonly IRepository<IFamily, int> _dbFamilyRepo;
        private readonly IDatabaseManager<(List<IFamily> InsertedEntities, List<IFamily> UpdatedEntities, List<IFamily> DeletedEntities), object?> _databaseManager;

        public override event EventHandler<ObservableCollection<FamilyViewModel>>? NotifiableObjectChanged;
        public VirtualFamilyViewModelNotifyingCenter(
            IPropertyNotifyingService<ObservableCollection<FamilyViewModel>> notifier,
            IPropertyNotifyingService<ObservableCollection<MaterialViewModel>> materialService,
            IEventAggregator eventAggregator,
            IRepository<IFamily, int> DBFamilyRepo,
            IDatabaseManager<(List<IFamily> InsertedEntities, List<IFamily> UpdatedEntities, List<IFamily> DeletedEntities), object?> databaseManager,
            IFamilySymbolManagementService familySymbolManager,
            IFamilyManagementService familyManager,
            IFamilyVMConverter familyVMFactory,
            IWindowService windowService,
            IDialogService dialogService) : base(notifier, materialService, familySymbolManager, familyManager, eventAggregator, familyVMFactory,dialogService,windowService)
        {
            _dbFamilyRepo = DBFamilyRepo;
            _databaseManager = databaseManager;
            // Rebuilds can start as soon as construction ends; Pause removes this subscription.
            databaseManager.DatabaseUpdatedEvent += FamilyDBManager_DatabaseUpdatedEvent;
        }
        private async void FamilyDBManager_DatabaseUpdatedEvent(object? sender, DBChangedEventArgs e)
        {
            // Assigned inside the dispatcher callback and read after the await, so the Removed
            // event gets the identifiers gathered there.
            List<long> removedIds = new();
            await _windowService.BeginInvokeFromDispatcher(
                DispatcherPriority.Send,
                () =>
                {
                    // Identifiers are captured before disposal and removal, so the Removed event
                    // can still name view models that are gone.
                    removedIds = NotifiableObject.Where(f => f.Element.Type == RevitEntityType.Virtual).Select(vms => vms.Identifier).ToList();
                    //Remove all virtual families in the Family viewmodels
                    NotifiableObject.All(f =>
                    {
                        // All is used only to visit every item, and the lambda always returns true
                        // so that no item is skipped.
                        if (f.Element.Type == RevitEntityType.Virtual) f.Dispose();
                        return true;
                    });
                    // View models that are not virtual stay in the collection.
                    NotifiableObject.RemoveAll(f => f.Element.Type == RevitEntityType.Virtual);
                }
                );

            RaiseEventInUiThread(new FilteredFamilyViewModelModifiedEvent()
                {
                    CollectionChangedAction = CollectionChangedAction.Removed,
                    FamilyViewModelsIds = removedIds
                }
            );

            var families = GetFamilies();
            
            //Add the new ones
            foreach (var family in families)
            {
                // Each family is converted and added in its own dispatcher call, awaited one after
                // another, so additions follow the filtered repository order.
                await _windowService.BeginInvokeFromDispatcher(
                    DispatcherPriority.Send,
                    () =>
                    {
                        NotifiableObject.Add(_familyVMFactory.ToFamilyViewModel(family));
                    });
            }

            // The list is read from the whole collection after the additions, so it names every
            // view model whose element is virtual at that point.
            RaiseEventInUiThread(new FilteredFamilyViewModelModifiedEvent()
                {
                    CollectionChangedAction = CollectionChangedAction.Added,
                    FamilyViewModelsIds = NotifiableObject.Where(f => f.Element.Type == RevitEntityType.Virtual).Select(vms => vms.Identifier).ToList()
                }
            );

            NotifiableObjectChanged?.Invoke(this, NotifiableObject);
        }

        private List<IFamily> GetFamilies()
        {
            // Versions are compared as integers. With the running version "5", families at "4" and
            // "5" are kept and "6" is dropped. A version that is not a whole number makes
            // int.Parse throw FormatException.
            return _dbFamilyRepo.GetAll().Where(f => int.Parse(f.Version) <= int.Parse(RevitCentral.Data.RevitVersion)).ToList();
        }

        /// <summary>
        /// Runs on the caller's thread with no dispatcher marshalling or events. Families are
        /// fetched before the old virtual view models are cleared.
        /// </summary>
        public override void InitializeNotifiableObject()
        {
            var families = GetFamilies();

            //Remove all virtual families in the Family viewmodels
            NotifiableObject.All(f =>
            {
                if (f.Element.Type == RevitEntityType.Virtual) f.Dispose();
                return true;
            });
            NotifiableObject.RemoveAll(f => f.Element.Type == RevitEntityType.Virtual);
            
            foreach (var family in families)
            {
                NotifiableObject.Add(_familyVMFactory.ToFamilyViewModel(family));
            }
        }
        /// <summary>
        /// While paused, database updates leave the collection as it is.
        /// </summary>
        public override void Pause()
        {
            _databaseManager.DatabaseUpdatedEvent -= FamilyDBManager_DatabaseUpdatedEvent;
        }

        /// <summary>
        /// Each call adds one subscription, so one call after a matching Pause restores a single
        /// rebuild per update.
        /// </summary>
        public override void Unpause()
        {
            _databaseManager.DatabaseUpdatedEvent += FamilyDBManager_DatabaseUpdatedEvent;
        }
    }
}
