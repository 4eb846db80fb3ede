/*
 * Keeps a shared collection of family view models in step with the loaded families of the active
 * Revit project, and republishes Revit changes as aggregated events. The constructor attaches
 * handlers for element, document and view changes through Unpause, and Pause detaches the same
 * three. Element changes are split into deleted, added and modified ids and handled in that order,
 * families before family symbols. Collection edits are posted to the UI dispatcher, and events go
 * out through the base class helpers. A document switch disposes and rebuilds every loaded-type
 * view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitAPI.Extensions;
using Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions;
using Alreto.Common.Utilities.Extensions;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Revit.FamilyStudio.Views.Controls;
using Alreto.Revit.FamilyStudio.Abstract;

namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    internal class LoadedFamilyViewModelNotifyingCenter : FamilyViewModelNotifyingCenter
    {
        #region Members
        /// <summary>
        /// Used only to enumerate the project's families when the collection is rebuilt.
        /// </summary>
        private readonly IFamilyCollectionService _familyCollector;
        #endregion

        #region Events

        /// <summary>
        /// Raised from OnElementsChanged only when the change carried at least one added, modified
        /// or deleted id. It passes the whole shared collection, not just the changed entries.
        /// </summary>
        public override event EventHandler<ObservableCollection<FamilyViewModel>> NotifiableObjectChanged;

        #endregion

        #region CTOR
        public LoadedFamilyViewModelNotifyingCenter(IPropertyNotifyingService<ObservableCollection<FamilyViewModel>> notifier,
          IPropertyNotifyingService<ObservableCollection<MaterialViewModel>> materialNotifier,
          IEventAggregator eventAggregator, IFamilyCollectionService familyCollector, IFamilySymbolManagementService familySymbolManager,
          IFamilyManagementService familyManager, IFamilyVMConverter familyVMFactory, IDialogService dialogService, IWindowService windowService)
          : base(notifier, materialNotifier, familySymbolManager, familyManager, eventAggregator, familyVMFactory, dialogService, windowService)
        {
            _familyCollector = familyCollector;
            // Subscribing here means the handlers run from construction onward. Unpause and Pause
            // must alternate, because a repeated += attaches the same handler a second time and it
            // would then run twice per event.
            Unpause();
        }

        public override void InitializeNotifiableObject()
        {
            InitializeViewModels(EditableOnly);
        }


        /// <summary>
        /// Only entries of type Loaded are cleared, so other entries such as virtual families
        /// survive. The fresh models are sorted by Name with the default string comparer and
        /// appended after those survivors.
        /// </summary>
        void InitializeViewModels(bool editableOnly)
        {
            //clear the view models in case of repetitions
            NotifiableObject.RemoveAll(fvm => fvm.Element.Type == RevitEntityType.Loaded);
            foreach (FamilyViewModel fm in GetFamilyViewModelsFromRevitProject(editableOnly).OrderBy(fm => fm.Name))
                NotifiableObject.Add(fm);
        }

        #endregion

        #region Event Overrides

        private void Data_DocumentChanged(object sender, EventArgs e)
        {
            // Old loaded view models are disposed before the rebuild replaces them in the
            // collection.
            foreach (FamilyViewModel viewModel in NotifiableObject.Where(fvm => fvm.Element.Type == RevitEntityType.Loaded))
            {
                viewModel.Dispose();
            }
            InitializeViewModels(EditableOnly);
            RaiseEventInUiThread(new DocumentChangedEvent());
        }

        private void OnElementsChanged(object sender, DocumentChangedEventArgs e)
        {
            List<ElementId> modifiedElementIds = e.GetModifiedElementIds().ToList();
            List<ElementId> addedElementIds = e.GetAddedElementIds().ToList();
            List<ElementId> deletedElementIds = e.GetDeletedElementIds().ToList();


            // Removals run before additions and updates, and within each kind families go before
            // symbols.
            HandleIfFamilyChanged(CollectionChangedAction.Removed, deletedElementIds);
            HandleIfFamilySymbolChanged(CollectionChangedAction.Removed, deletedElementIds);

            HandleIfFamilyChanged(CollectionChangedAction.Added, addedElementIds);
            HandleIfFamilySymbolChanged(CollectionChangedAction.Added, addedElementIds);

            HandleIfFamilyChanged(CollectionChangedAction.Updated, modifiedElementIds);
            HandleIfFamilySymbolChanged(CollectionChangedAction.Updated, modifiedElementIds);

            // One modified id and nothing else gives 1 + 0 + 0 > 0, so subscribers are notified.
            // An empty change raises nothing.
            if ((modifiedElementIds.Count + deletedElementIds.Count + addedElementIds.Count) > 0)
            {
                NotifiableObjectChanged?.Invoke(this, NotifiableObject);
            }
        }

        /// <summary>
        /// Every action except Removed takes the adding path, including Updated, because that path
        /// resolves the ids to live FamilySymbol elements. Deleted ids can no longer be resolved
        /// from the document, so removal matches them against the existing view models instead.
        /// </summary>
        private void HandleIfFamilySymbolChanged(CollectionChangedAction action, List<ElementId> elementIds)
        {
            switch (action)
            {
              case CollectionChangedAction.Removed:
                RaiseEventWhenRemovingFamilySymbol(action, elementIds);
                break;
              default:
                RaiseEventWhenAddingFamilySymbol(action, elementIds);
                break;
            }
        }

        private void RaiseEventWhenAddingFamilySymbol(CollectionChangedAction action, List<ElementId> elementIds)
        {
            var familySymbols = elementIds.GetElementFromElementIDs<FamilySymbol>().ToList();
            if (!familySymbols.Any())
                return;
            // Groups symbol ids under their family id. For example, symbols 301 and 302 of family
            // 100 give {100: [301, 302]}.
            var familyIdToFamilySymbols = familySymbols
              .GroupBy(fs => Convert.ToInt64(fs.Family.Id.IntegerValue))
              .ToDictionary(g => g.Key, g => g.Select(fs => Convert.ToInt64(fs.Id.IntegerValue)).ToList());
            RaiseEventInUiThread(new FamilySymbolModifiedEvent
            {
                FamilyIdToFamilySymbolsId = familyIdToFamilySymbols,
                CollectionChangedAction = action
            });
        }

        private void RaiseEventWhenRemovingFamilySymbol(CollectionChangedAction action, List<ElementId> elementIds)
        {
            var familyIdToFamilySymbol = new Dictionary<long, List<long>>();
            // This is a lazy query, so it is re-enumerated for every Contains check in the loop
            // below.
            var deletedIds = elementIds.Select(id => Convert.ToInt64(id.IntegerValue));
            foreach (var family in NotifiableObject)
            {
                // Keeps only the family types whose Identifier matches a deleted id. Each family
                // that has any matches becomes a key under its own Identifier.
                var ids = family.Property.FamilyTypes.Where(familySymbol => deletedIds.Contains(familySymbol.Identifier)).Select(familySymbol => familySymbol.Identifier).ToList();
                if (ids.Any())
                    familyIdToFamilySymbol.Add(family.Identifier, ids);
            }
            if (familyIdToFamilySymbol.Any())
                RaiseEventInUiThread(new FamilySymbolModifiedEvent
                {
                    FamilyIdToFamilySymbolsId = familyIdToFamilySymbol,
                    CollectionChangedAction = action
                });
        }

        private void HandleIfFamilyChanged(CollectionChangedAction action, List<ElementId> elementIds)
        {
            try
            {
                switch (action)
                {
                  case CollectionChangedAction.Added:

                      // Ids that do not resolve to a Family resolve to null and are dropped, so
                      // symbol ids and other elements are skipped here.
                      var FamilyVMsToAdd = GetAddedFamilyViewModelsOnUpdate(elementIds
                          .Select(elem => elem.GetElementFromElementID<Family>()).Where(f => f != null).ToList());
                      if (!FamilyVMsToAdd.Any())
                          return;

                      foreach (var item in FamilyVMsToAdd)
                      {
                          // Each insertion is queued on the dispatcher at Send priority and runs
                          // later on the UI thread, not inside this loop.
                          _windowService.BeginInvokeFromDispatcher(DispatcherPriority.Send, () =>
                          {
                              var exists = NotifiableObject.FirstOrDefault(f =>
                                  f.Name == item.Name && f.Element.Type == RevitEntityType.Virtual);
                              // Counts the leading entries that sort ordinally before the new
                              // name. With names A, C, E and a new D, the count is 2, so D is
                              // inserted before E. This only places the item correctly if the
                              // collection is already in ordinal order.
                              var indexToPlace = NotifiableObject.TakeWhile(fvm => string.Compare(fvm.Name, item.Name, StringComparison.Ordinal) < 0).Count();
                              NotifiableObject.Insert(indexToPlace, item);
                          });
                      }
                      RaiseEventInUiThread(new FilteredFamilyViewModelModifiedEvent
                      {
                        CollectionChangedAction = action,
                        FamilyViewModelsIds = FamilyVMsToAdd.Select(vms => vms.Identifier).ToList()
                      });
                      break;

                  case CollectionChangedAction.Removed:
                      // A view model matches when its Identifier equals a removed id's integer
                      // value.
                      var FamilyVMsToRemove = NotifiableObject
                          .Where(fvm => elementIds.Any(id => fvm.Identifier == Convert.ToInt64(id.IntegerValue)))
                          .ToList();
                      if (!FamilyVMsToRemove.Any())
                          return;

                      foreach (var item in FamilyVMsToRemove)
                      {
                          // Unsubscribing happens immediately, while the removal from the
                          // collection is deferred to the dispatcher.
                          item.UnSubscribeFromEventSystem();
                          _windowService.BeginInvokeFromDispatcher(DispatcherPriority.Send, () => NotifiableObject.Remove(item));
                      }
                      RaiseEventInUiThread(new FilteredFamilyViewModelModifiedEvent
                      {
                        CollectionChangedAction = action,
                        FamilyViewModelsIds = FamilyVMsToRemove.Select(vms => vms.Identifier).ToList()
                      });

                      break;

                  case CollectionChangedAction.Updated:

                      // Only ids that resolve to a Family are reported. Modified symbols are
                      // reported separately by the symbol handler.
                      var modifiedFamilies = elementIds.GetElementFromElementIDs<Family>()
                          .Select(fsm => Convert.ToInt64(fsm.Id.IntegerValue)).ToList();
                      if (!modifiedFamilies.Any())
                          return;

                      RaiseEventInUiThread(new FamilyViewModelModifiedEvent
                      {
                        CollectionChangedAction = action,
                        FamilyViewModelsIds = modifiedFamilies
                      });
                      break;

                  default:
                      // Reached only for enum values not listed above. The exception is caught
                      // below like any other.
                      throw new ArgumentOutOfRangeException(nameof(action), action, null);

              }
            }
            catch (Exception e)
            {
                // Every exception from this method ends here: the message is shown and the
                // exception is swallowed, so OnElementsChanged carries on with its remaining
                // steps.
                MessageBoxDisplay.ShowAsync(e.Message);
            }
        }

        

        private void Data_ViewChanged(object sender, EventArgs e)
        {
            // A view change alters no data and is only forwarded to aggregator subscribers.
            _eventAggregator.RaiseEvent(new ViewChangedEvent());
        }

        #endregion


        private List<FamilyViewModel> GetAddedFamilyViewModelsOnUpdate(List<Family> families)
        {
            // Families the converter returns null for are dropped. Distinct removes duplicates
            // according to FamilyViewModel's equality.
            return families.Select(f => _familyVMFactory.ToFamilyViewModel(f)).Where(fvm => fvm != null)
                .Distinct().ToList();

        }

        List<FamilyViewModel> GetFamilyViewModelsFromRevitProject(bool editableOnly)
        {
            // The result keeps the collector's order; InitializeViewModels sorts it by name
            // afterwards.
            return _familyCollector.GetAllFamilies(editableOnly)
               .Select(f => _familyVMFactory.ToFamilyViewModel(f)).ToList();
        }
    
        public override void Pause()
        { 
          // Removing a handler that is not attached leaves the event unchanged, so calling Pause
          // twice in a row does no harm.
          RevitCentral.Data.ElementsChanged -= OnElementsChanged;
          RevitCentral.Data.DocumentChanged -= Data_DocumentChanged;
          RevitCentral.Data.ViewChanged -= Data_ViewChanged;
        }

        public override void Unpause()
        {
          RevitCentral.Data.ElementsChanged += OnElementsChanged;
          RevitCentral.Data.DocumentChanged += Data_DocumentChanged;
          RevitCentral.Data.ViewChanged += Data_ViewChanged;
        }
    }
}
