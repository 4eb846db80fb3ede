/*
 * Turns Revit document change events into collection-change notifications about detail views. The
 * constructor attaches handlers to RevitCentral.Data's ElementsChanged and DocumentChanged events.
 * OnElementsChanged splits each change set into added, modified and deleted ids and sends each
 * non-empty group to its own handler. Added and modified elements are mapped to views by the
 * collector and then to detail view models. Deleted ids become bare view models that carry only
 * the id. Each handler raises NotifiableObjectChanged with the matching action, while a document
 * switch is republished on the UI thread; Pause and Unpause detach and reattach both handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Alreto.Common.RevitAPI;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Revit.FamilyStudio.Arguments;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.RevitLayer.Collectors;
using Alreto.Revit.FamilyStudio.Services.DetailElements;
using Serilog;

namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    public sealed class DetailItemsNotifyingService : NotifyingCenter<DetailElementCollectionChangedArgument>
    {
        /// <summary>
        /// Maps changed elements to the views they belong to and builds detail view models for
        /// those views.
        /// </summary>
        private readonly RevitDetailElementCollector _detailElementCollector;
        private readonly ILogger _logger;

        public DetailItemsNotifyingService(IEventAggregator eventAggregator,
            IWindowService windowService,
            RevitDetailElementCollector detailElementCollector,
            ILogger logger) : base(windowService, eventAggregator)
        {
            _detailElementCollector = detailElementCollector;
            _logger = logger;
            _logger.Information("DetailItemsNotifyingService initialized");
            // Attaching here means notifications start as soon as the service is constructed, with
            // no Unpause call needed first.
            RevitCentral.Data.ElementsChanged += OnElementsChanged;
            RevitCentral.Data.DocumentChanged += Data_DocumentChanged;
        }

        private void OnElementsChanged(object sender, DocumentChangedEventArgs e)
        {
            // The document resolves added and modified ids to elements; deleted ids are passed on
            // as ids only.
            var doc = e.GetDocument();

            var addedIds = e.GetAddedElementIds();
            var modifiedIds = e.GetModifiedElementIds();
            var deletedIds = e.GetDeletedElementIds();

            if (addedIds.Any())
            {
                // Resolves each ElementId through the document that raised the change.
                var addedEles = addedIds.Select(doc.GetElement).ToArray();
                // The returned task is not awaited, so the Added notification can arrive after
                // this handler has returned.
                HandleIfAdded(addedEles, doc);
            }

            if (modifiedIds.Any())
            {
                var modifiedEles = modifiedIds.Select(doc.GetElement).ToArray();
                HandleIfUpdated(modifiedEles, doc);
            }

            if (deletedIds.Any())
            {
                HandleIfDeleted(deletedIds.ToArray());
            }
        }

        /// <summary>
        /// Returns early when the elements map to no views or the views yield no view models, so no
        /// empty notification is raised. The cached container is looked up from the first view's
        /// document title and local path and is used for every view in the batch.
        /// </summary>
        private async Task HandleIfAdded(IEnumerable<Element> elements, Document doc)
        {
            var views = _detailElementCollector.GetViewsFromElements(elements).ToArray();
            if (!views.Any())
            {
                return;
            }

            var docContainer = await CachedElements.GetDocumentContainer(views.First().Document.Title, views.First().Document.RetrieveLocalPath());
            var vms = _detailElementCollector.GetDetailViewModels(views, docContainer, doc).ToArray();
            if (!vms.Any())
            {
                return;
            }

            var args = new DetailElementCollectionChangedArgument
            {
                UpdatedCollection = vms,
                CollectionChangedAction = CollectionChangedAction.Added
            };

            NotifiableObjectChanged?.Invoke(this, args);
            _logger.Information("New added views detected : " + args.UpdatedCollection.First().Name);
        }

        /// <summary>
        /// Follows the same steps as HandleIfAdded, but passes null instead of the document to
        /// GetDetailViewModels and raises Updated.
        /// </summary>
        private async Task HandleIfUpdated(IEnumerable<Element> elements, Document doc)
        {
            var views = _detailElementCollector.GetViewsFromElements(elements).ToArray();
            if (!views.Any())
            {
                return;
            }

            var docContainer = await CachedElements.GetDocumentContainer(views.First().Document.Title, views.First().Document.RetrieveLocalPath());

            var vms = _detailElementCollector.GetDetailViewModels(views, docContainer, null).ToArray();
            if (!vms.Any())
            {
                return;
            }

            var args = new DetailElementCollectionChangedArgument
            {
                UpdatedCollection = vms,
                CollectionChangedAction = CollectionChangedAction.Updated
            };

            NotifiableObjectChanged?.Invoke(this, args);
            _logger.Information("Updated views detected : " + args.UpdatedCollection.First().Name);
        }

        /// <summary>
        /// Each view model carries only Id, set from ElementId.IntegerValue, so subscribers must
        /// match removals by Id alone.
        /// </summary>
        private void HandleIfDeleted(IEnumerable<ElementId> elementIds)
        {
            var vms = elementIds.Select(e => new Models.DetailElements.DetailViewModel
            {
                Id = e.IntegerValue
            }).ToArray();

            if (!vms.Any())
            {
                return;
            }

            var args = new DetailElementCollectionChangedArgument()
            {
                UpdatedCollection = vms,
                CollectionChangedAction = CollectionChangedAction.Removed
            };

            NotifiableObjectChanged?.Invoke(this, args);
            _logger.Information("Remove views detected : " + args.UpdatedCollection.First().Name);
        }

        /// <summary>
        /// A document switch carries no element data and is republished as a DocumentChangedEvent
        /// through RaiseEventInUiThread.
        /// </summary>
        private void Data_DocumentChanged(object sender, EventArgs e)
        {
            RaiseEventInUiThread(new DocumentChangedEvent());
        }

        public override event EventHandler<DetailElementCollectionChangedArgument> NotifiableObjectChanged;
        /// <summary>
        /// This class never writes this property; change data travels only in the
        /// NotifiableObjectChanged arguments.
        /// </summary>
        public override DetailElementCollectionChangedArgument NotifiableObject { get; set; }
        public override void InitializeNotifiableObject()
        {

        }

        public override void Pause()
        {
            RevitCentral.Data.ElementsChanged -= OnElementsChanged;
            RevitCentral.Data.DocumentChanged -= Data_DocumentChanged;
        }

        /// <summary>
        /// Each call attaches the handlers again, so calls must alternate with Pause to keep one
        /// subscription per event.
        /// </summary>
        public override void Unpause()
        {
            RevitCentral.Data.ElementsChanged += OnElementsChanged;
            RevitCentral.Data.DocumentChanged += Data_DocumentChanged;
        }
    }
}
