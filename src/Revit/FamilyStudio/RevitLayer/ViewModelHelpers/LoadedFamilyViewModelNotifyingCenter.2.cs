using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Common.Utilities.Extensions;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers.CategoryHandler;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Revit.FamilyStudio.Views.Controls;
using Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions;
using Alreto.Common.RevitAPI;
using RevitElement = Autodesk.Revit.DB.Element;
using RevitFamily = Autodesk.Revit.DB.Family;
using RevitFamilySymbol = Autodesk.Revit.DB.FamilySymbol;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    internal class LoadedFamilyViewModelNotifyingCenter : FamilyViewModelNotifyingCenter
    {
        public override event EventHandler<ObservableCollection<FamilyViewModel>> NotifiableObjectChanged;

        public LoadedFamilyViewModelNotifyingCenter(IPropertyNotifyingService<ObservableCollection<FamilyViewModel>> notifier,
                                                    IPropertyNotifyingService<ObservableCollection<MaterialViewModel>> materialNotifier,
                                                    IEventAggregator eventAggregator,
                                                    IFamilyCollectionService familyCollector,
                                                    IFamilySymbolManagementService familySymbolManager,
                                                    IFamilyManagementService familyManager,
                                                    IFamilyVMConverter familyVMFactory,
                                                    IDialogService dialogService,
                                                    IWindowService windowService)
            : base(notifier, materialNotifier, familySymbolManager, familyManager, eventAggregator, familyVMFactory, dialogService, windowService)
        {
            _familyCollector = familyCollector;
            // Subscribes to Revit events as soon as the object is built, so changes are tracked
            // from construction on.
            Unpause();
        }

        public override void InitializeNotifiableObject()
        {
            InitializeViewModels(EditableOnly);
        }

        private void InitializeViewModels(bool editableOnly)
        {
            // Only Loaded entries are replaced, so any other entries in the shared collection
            // survive a rebuild.
            NotifiableObject.RemoveAll(fvm => fvm.Element.Type == RevitEntityType.Loaded);

            // Sorted by name on rebuild so later inserts by name land in order.
            foreach (FamilyViewModel fvm in GetFamilyViewModelsFromRevitProject(editableOnly)
                                             .OrderBy(fm => fm.Name))
            {
                NotifiableObject.Add(fvm);
            }
        }

        /// <summary>
        /// Disposes the old Loaded view models before the rebuild drops them, then tells listeners
        /// the document switched.
        /// </summary>
        private void Data_DocumentChanged(object sender, EventArgs e)
        {
            foreach (FamilyViewModel fvm in NotifiableObject.Where(fvm => fvm.Element.Type == RevitEntityType.Loaded))
            {
                fvm.Dispose();
            }

            InitializeViewModels(EditableOnly);

            RaiseEventInUiThread(new DocumentChangedEvent());
        }

        private void OnElementsChanged(object sender, DocumentChangedEventArgs e)
        {
            // This list holds the modified ids and feeds the Updated pass below; removed ids are
            // taken from GetDeletedElementIds.
            var deletedElementsId = e.GetModifiedElementIds().ToList();
            var addedElementsId   = e.GetAddedElementIds().ToList();
            var removedElementsId = e.GetDeletedElementIds().ToList();

            // Removals run before additions, and each family pass runs before its symbol pass, so
            // listeners see a removed family before its types and an added family before types are
            // reported for it.
            HandleIfFamilyChanged(CollectionChangedAction.Removed, removedElementsId);
            HandleIfFamilySymbolChanged(CollectionChangedAction.Removed, removedElementsId);

            HandleIfFamilyChanged(CollectionChangedAction.Added, addedElementsId);
            HandleIfFamilySymbolChanged(CollectionChangedAction.Added, addedElementsId);

            HandleIfFamilyChanged(CollectionChangedAction.Updated, deletedElementsId);
            HandleIfFamilySymbolChanged(CollectionChangedAction.Updated, deletedElementsId);

            // Listeners of NotifiableObjectChanged get one call per Revit change batch that
            // touched any element, even if no family or type was among them.
            if (deletedElementsId.Count + removedElementsId.Count + addedElementsId.Count > 0)
            {
                NotifiableObjectChanged?.Invoke(this, NotifiableObject);
            }
        }

        private void HandleIfFamilySymbolChanged(CollectionChangedAction action, List<ElementId> elementIds)
        {
            if (action == CollectionChangedAction.Removed)
            {
                RaiseEventWhenRemovingFamilySymbol(action, elementIds);
            }
            else
            {
                RaiseEventWhenAddingFamilySymbol(action, elementIds);
            }
        }

        private void RaiseEventWhenAddingFamilySymbol(CollectionChangedAction action, List<ElementId> elementIds)
        {
            // Ids that are not family symbols drop out here, so a batch with no added or modified
            // types raises nothing.
            List<RevitFamilySymbol> addedFamilySymbols = elementIds
                .GetElementFromElementIDs<RevitFamilySymbol>()
                .ToList();
            if (!addedFamilySymbols.Any())
            {
                return;
            }

            // Types are grouped by their owning family id, so two new types 21 and 22 of family 5
            // become 5 -> [21, 22].
            var familyIdToFamilySymbolsId = addedFamilySymbols
                .GroupBy(fs => fs.Family.Id.Value)
                .ToDictionary(g => g.Key, g => g.Select(fs => fs.Id.Value).ToList());

            RaiseEventInUiThread(new FamilySymbolModifiedEvent
            {
                FamilyIdToFamilySymbolsId = familyIdToFamilySymbolsId,
                CollectionChangedAction = action
            });
        }

        /// <summary>
        /// Deleted elements can no longer be fetched from the document, so their ids are matched
        /// against the types already held by each view model. With deleted ids {12, 40} and a
        /// family 7 holding types 12 and 13, the event carries 7 -&gt; [12].
        /// </summary>
        private void RaiseEventWhenRemovingFamilySymbol(CollectionChangedAction action, List<ElementId> elementIds)
        {
            Dictionary<long, List<long>> familyIdToFamilySymbolsId = new Dictionary<long, List<long>>();
            IEnumerable<long> integers = elementIds
                .Select(id => id.Value);

            foreach (FamilyViewModel fvm in NotifiableObject)
            {
                List<long> ids = fvm.Property.FamilyTypes.Where(familySymbol => integers.Contains(familySymbol.Identifier))
                    .Select(familySymbol => familySymbol.Identifier)
                    .ToList();

                if (ids.Any())
                {
                    familyIdToFamilySymbolsId.Add(fvm.Identifier, ids);
                }
            }

            if (familyIdToFamilySymbolsId.Any())
            {
                RaiseEventInUiThread(new FamilySymbolModifiedEvent
                {
                    FamilyIdToFamilySymbolsId = familyIdToFamilySymbolsId,
                    CollectionChangedAction = action
                });
            }
        }

        private void HandleIfFamilyChanged(CollectionChangedAction action, List<ElementId> elementIds)
        {
            try
            {
                switch (action)
                {
                    case CollectionChangedAction.Added:

                        List<FamilyViewModel> addedFamilyViewModels = GetAddedFamilyViewModelsOnUpdate(
                            elementIds
                                .Select(elem => elem.GetElementFromElementID<RevitFamily>())
                                .Where(f => f != null)
                                .ToList()
                        );

                        if (!addedFamilyViewModels.Any())
                        {
                            return;
                        }

                        foreach (FamilyViewModel item in addedFamilyViewModels)
                        {
                            // The collection is changed on the dispatcher because the UI binds to
                            // it; the filtered event below is raised without waiting for these
                            // inserts to run.
                            _windowService.BeginInvokeFromDispatcher(System.Windows.Threading.DispatcherPriority.Send,
                                () =>
                                {
                                    FamilyViewModel? existingFamily =
                                        NotifiableObject.FirstOrDefault(f => f.Name == item.Name && f.Element.Type == RevitEntityType.Virtual);

                                    // Finds the first entry whose name is not ordinally before the
                                    // new one and inserts there, which keeps the list in name
                                    // order as long as it was sorted by ordinal comparison.
                                    int index = NotifiableObject.TakeWhile(fvm => string.Compare(fvm.Name, item.Name, StringComparison.Ordinal) < 0).Count();

                                    NotifiableObject.Insert(index, item);
                                }
                            );
                        }


                        RaiseEventInUiThread(new FilteredFamilyViewModelModifiedEvent
                        {
                            CollectionChangedAction = action,
                            FamilyViewModelsIds = addedFamilyViewModels.Select(vms => vms.Identifier).ToList()
                        });

                        break;
                    case CollectionChangedAction.Removed:

                        // Matches by identifier across every entry, whatever its element type.
                        List<FamilyViewModel> removedfamilyViewModels = NotifiableObject
                            .Where(fvm => elementIds.Any(id => fvm.Identifier == id.Value))
                            .ToList();

                        if (!removedfamilyViewModels.Any())
                        {
                            return;
                        }

                        foreach (FamilyViewModel item in removedfamilyViewModels)
                        {
                            // Unsubscribing happens right away, while the removal from the
                            // collection is queued on the dispatcher.
                            item.UnSubscribeFromEventSystem();

                            _windowService.BeginInvokeFromDispatcher(System.Windows.Threading.DispatcherPriority.Send,
                                () =>
                                {
                                    NotifiableObject.Remove(item);
                                }
                            );
                        }

                        RaiseEventInUiThread(new FilteredFamilyViewModelModifiedEvent
                        {
                            CollectionChangedAction = action,
                            FamilyViewModelsIds = removedfamilyViewModels.Select(vms => vms.Identifier).ToList()
                        });

                        break;
                    case CollectionChangedAction.Updated:

                        // Only ids that still resolve to a Family in the document are reported as
                        // updated.
                        List<long> updatedFamilyViewModelsId = elementIds
                            .GetElementFromElementIDs<RevitFamily>()
                            .Select(fsm => fsm.Id.Value)
                            .ToList();

                        if (!updatedFamilyViewModelsId.Any())
                        {
                            return;
                        }

                        RaiseEventInUiThread(new FamilyViewModelModifiedEvent
                        {
                            CollectionChangedAction = action,
                            FamilyViewModelsIds = updatedFamilyViewModelsId
                        });

                        break;
                }
            }
            catch (Exception exception)
            {
                MessageBoxDisplay.ShowAsync(exception.Message);
            }
        }

        private void Data_ViewChanged(object sender, EventArgs e)
        {
            _eventAggregator.RaiseEvent(new ViewChangedEvent());
        }

        private List<FamilyViewModel> GetAddedFamilyViewModelsOnUpdate(List<RevitFamily> family)
        {
            // Families the converter cannot turn into a view model are skipped, and repeats are
            // removed.
            return family
                .Select(f => _familyVMFactory.ToFamilyViewModel(f))
                .Where(fvm => fvm != null)
                .Distinct()
                .ToList();
        }

        private List<FamilyViewModel> GetFamilyViewModelsFromRevitProject(bool editableOnly)
        {
            return _familyCollector
                .GetAllFamilies(editableOnly)
                .Select(f => _familyVMFactory.ToFamilyViewModel(f))
                .ToList();
        }

        /// <summary>
        /// Detaches all three Revit handlers; Unpause attaches them again, so calling Unpause twice
        /// without a Pause in between would handle each event twice.
        /// </summary>
        public override void Pause()
        {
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
