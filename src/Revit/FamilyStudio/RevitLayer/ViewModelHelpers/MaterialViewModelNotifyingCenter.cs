/*
 * Keeps a collection of material view models in step with the open Revit model. Two Revit hooks
 * lead to the same refresh: a document switch, and element changes that touch a material. A
 * refresh runs on the UI dispatcher, rebuilds the whole collection from the material collector,
 * assigns it and raises NotifiableObjectChanged with it. Pause and Unpause detach and reattach
 * both hooks.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Alreto.Common.RevitAPI;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    internal class MaterialViewModelNotifyingCenter : ObservableObject, IPropertyNotifyingService<ObservableCollection<MaterialViewModel>>
    {
        public event EventHandler<ObservableCollection<MaterialViewModel>> NotifiableObjectChanged;
        private readonly IMaterialCollector _materialCollector;
        private readonly IWindowService _windowService;
        /// <summary>
        /// Starts as an empty collection so the deleted-id check in OnElementsChanged has a list to
        /// search before InitializeNotifiableObject has run.
        /// </summary>
        private ObservableCollection<MaterialViewModel> _notifiableObjects = new();
        public ObservableCollection<MaterialViewModel> NotifiableObject
        {
            get => _notifiableObjects;
            set => SetProperty(ref _notifiableObjects, value);
        }
        public MaterialViewModelNotifyingCenter(IMaterialCollector materialCollector, IWindowService windowService)
        {
            _materialCollector = materialCollector;
            _windowService = windowService;
            // Subscribing here means refreshes can start as soon as the object exists, before
            // InitializeNotifiableObject is called.
            RevitCentral.Data.ElementsChanged += OnElementsChanged;
            RevitCentral.Data.DocumentChanged += Data_DocumentChanged;
        }

        private async void Data_DocumentChanged(object sender, EventArgs e)
        {
            await UpdateMaterialViewModels();
        }
        private async Task UpdateMaterialViewModels()
        {
            // Send priority puts the rebuild ahead of other queued UI work. The collection is
            // replaced rather than edited, so bound views receive a new instance.
            await _windowService.BeginInvokeFromDispatcher(DispatcherPriority.Send, async () =>
            {
                NotifiableObject = await GetMaterialViewModels();
                NotifiableObjectChanged?.Invoke(this, NotifiableObject);
            });
        }
        private async void OnElementsChanged(object sender, DocumentChangedEventArgs e)
        {
            var addedIds = e.GetAddedElementIds();
            var deletedIds = e.GetDeletedElementIds();
            var modifiedIds = e.GetModifiedElementIds();
            // Added, deleted and modified ids are merged so that one check covers all three;
            // adding a wall and modifying a material in the same change still triggers a refresh
            // because of the material.
            var changedIds = new List<ElementId>();
            changedIds.AddRange(addedIds);
            changedIds.AddRange(deletedIds);
            changedIds.AddRange(modifiedIds);
            // Deleted ids no longer resolve, so they count as materials when the list shows them.
            if (!changedIds.Any(elm => RevitCentral.Data.Doc.GetElement(elm) is Material)
                && !deletedIds.Any(elm => NotifiableObject.Any(m => m.ID == elm.IntegerValue)))
            {
                // For example, deleting only a wall gives no id that resolves to a Material and no
                // deleted id that matches an ID in the list, so no refresh happens.
                return;
            }
            await UpdateMaterialViewModels();
        }

        public void InitializeNotifiableObject()
        {
            // Blocks on the asynchronous collection and assigns the result without raising
            // NotifiableObjectChanged.
            NotifiableObject = GetMaterialViewModels().Result;
        }
        private async Task<ObservableCollection<MaterialViewModel>> GetMaterialViewModels()
        {
            var materials = await _materialCollector.GetMaterial();
            var materialObjects = new ObservableCollection<MaterialViewModel>();
            foreach (var material in materials.Return)
            {
                // ID holds the integer form of the element id, which is the value
                // OnElementsChanged compares deleted ids against.
                materialObjects.Add(new MaterialViewModel()
                {
                    Material = material,
                    Name = material.Name,
                    ID = material.Id.IntegerValue
                });
            }
            return materialObjects;
        }
        public void Pause()
        {
            RevitCentral.Data.ElementsChanged -= OnElementsChanged;
            RevitCentral.Data.DocumentChanged -= Data_DocumentChanged;

        }
        public void Unpause()
        {
            RevitCentral.Data.ElementsChanged += OnElementsChanged;
            RevitCentral.Data.DocumentChanged += Data_DocumentChanged;
        }
    }
}
