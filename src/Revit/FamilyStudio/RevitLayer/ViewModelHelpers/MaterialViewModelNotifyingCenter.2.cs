using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Common.WPFEssentials.Common;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Alreto.Revit.FamilyStudio.ViewModels;
using System.Collections.ObjectModel;
using Alreto.Common.RevitAPI;

namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    /// <summary>
    /// Keeps the material list in step with the open document, reloading on a document switch or
    /// when any material element is added, deleted or modified.
    /// </summary>
    internal class MaterialViewModelNotifyingCenter : ObservableObject, IPropertyNotifyingService<ObservableCollection<MaterialViewModel>>
    {
        #region BACKING FIELDS 
        private ObservableCollection<MaterialViewModel> _notifiableObjects = new ObservableCollection<MaterialViewModel>();
        private readonly IMaterialCollector _materialCollector;
        private readonly IWindowService _windowService;
        #endregion

        #region CONSTRUCTORS 
        public MaterialViewModelNotifyingCenter(IMaterialCollector materialCollector, IWindowService windowService)
        {
            _materialCollector = materialCollector;
            _windowService = windowService;

            // Subscribed from construction, so the list refreshes before anyone calls Unpause;
            // Pause removes exactly these two handlers.
            RevitCentral.Data.ElementsChanged += OnElementsChanged;
            RevitCentral.Data.DocumentChanged += Data_DocumentChanged;
        }
        #endregion

        #region OBSERVABLE PROPERTIES

        // MATERIAL 
        public ObservableCollection<MaterialViewModel> NotifiableObject
        {
            get => _notifiableObjects;
            set => SetProperty(ref _notifiableObjects, value);
        }


        #endregion

        #region EVENTS 
        public event EventHandler<ObservableCollection<MaterialViewModel>> NotifiableObjectChanged;
        #endregion

        #region EVENT HANDLERS 
        private async void Data_DocumentChanged(object sender, EventArgs e)
        {
            await UpdateMaterialViewModels();
        }


        private async Task UpdateMaterialViewModels()
        {
            // The reload and the change event run through the window dispatcher at background
            // priority, so listeners get the new list after pending UI work.
            await _windowService.BeginInvokeFromDispatcher(System.Windows.Threading.DispatcherPriority.Background, async () =>
            {
                // A new collection replaces the old one rather than being edited in place, so
                // holders of the old reference keep stale data until they handle the event.
                NotifiableObject = await GetMaterialViewModels();
                NotifiableObjectChanged?.Invoke(this, NotifiableObject);

            });
        }

        private async void OnElementsChanged(object? sender, DocumentChangedEventArgs e)
        {
            List<ElementId> alteredElementIds = new List<ElementId>();
            alteredElementIds.AddRange(e.GetAddedElementIds());
            alteredElementIds.AddRange(e.GetDeletedElementIds());
            alteredElementIds.AddRange(e.GetModifiedElementIds());

            // Deleted ids are looked up in the current document as well; they count only if
            // GetElement still returns a Material for them.
            bool isMaterialModified = alteredElementIds.Any(elm => RevitCentral.Data.Doc.GetElement(elm) is Autodesk.Revit.DB.Material);

            // Changes that touch no material cause no reload and no event.
            if (!isMaterialModified) return;

            await UpdateMaterialViewModels();
        }
        #endregion

        #region METHOD OVERRIDES 
        public void InitializeNotifiableObject()
        {

            // Blocks until the collector finishes, and raises no NotifiableObjectChanged.
            NotifiableObject = GetMaterialViewModels().Result;
        }
        #endregion

        #region INTERNAL METHODS 
        private async Task<ObservableCollection<MaterialViewModel>> GetMaterialViewModels()
        {
            ObservableCollection<MaterialViewModel> materialObjects = new ObservableCollection<MaterialViewModel>();

            foreach (var m in (await _materialCollector.GetMaterial()).Return)
            {
                materialObjects.Add(new MaterialViewModel() { Material = m, Name = m.Name, ID = m.Id.IntegerValue });
            }

            return materialObjects;

        }
        #endregion

        #region Pausable
        public void Pause()
        {
            // Pause and Unpause are not counted; calling Unpause twice subscribes each handler
            // twice and doubles every reload.
            RevitCentral.Data.ElementsChanged -= OnElementsChanged;
            RevitCentral.Data.DocumentChanged -= Data_DocumentChanged;
        }

        public void Unpause()
        {
            RevitCentral.Data.ElementsChanged += OnElementsChanged;
            RevitCentral.Data.DocumentChanged += Data_DocumentChanged;
        }
        #endregion
    }
}
