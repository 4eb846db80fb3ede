/*
 * Base view model that keeps a numeric identifier and the window, dispatcher, progress and Revit
 * worker services, all assigned once by the protected constructor for derived view models to use.
 */
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Services;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    public class DatabaseViewModel : EventAggregatedObject
    {
        private long Id { get; }
        public IWindowService WindowService { get; private set; }
        public IDispatcherService DispatcherService { get; private set; }
        public IProgressServiceLocator ProgressServiceLocator { get; private set; }
        public IRevitWorkerService RevitWorkerService { get; private set; }

        /// <summary>
        /// Public read-only access to the private Id, which is fixed at construction.
        /// </summary>
        public long Identifier => Id;

        /// <summary>
        /// Protected, so only derived classes can create instances; the event aggregator is passed
        /// on to the base class.
        /// </summary>
        protected DatabaseViewModel(IEventAggregator eventAggregator, IWindowService windowService, IDispatcherService dispatcherService, IProgressServiceLocator progressServiceLocator, IRevitWorkerService workerService, long id) : base(eventAggregator)
        {
            ProgressServiceLocator = progressServiceLocator;
            WindowService = windowService;
            DispatcherService = dispatcherService;
            RevitWorkerService = workerService;
            Id = id;
        }

        /// <summary>
        /// Overrides the base disposal hook but does nothing, so none of the stored services are
        /// released here.
        /// </summary>
        protected override void OnDispose()
        {
        }
    }
}
