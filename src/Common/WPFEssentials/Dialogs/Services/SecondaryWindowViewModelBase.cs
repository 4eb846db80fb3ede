/*
 * Base for view models of secondary windows. It adds a title to ProgressableObject, whose
 * constructor registers progress and cancellation services under the concrete view model type.
 */
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Common.WPFEssentials.EventAggregation;

namespace Alreto.Common.WPFEssentials.Dialogs.Services
{
    public abstract class SecondaryWindowViewModelBase : ProgressableObject
    {
        /// <summary>
        /// Set by the constructor and settable later; a plain property, so it raises no change
        /// notification.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="eventAggregator"></param>
        /// <param name="windowService"></param>
        /// <param name="dispatcherService"></param>
        /// <param name="progressServiceLocator"></param>
        /// <param name="title"></param>
        protected SecondaryWindowViewModelBase(
            IEventAggregator eventAggregator,
            IWindowService windowService,
            IDispatcherService dispatcherService,
            IProgressServiceLocator progressServiceLocator,
            string title)
            : base(eventAggregator, windowService, dispatcherService, progressServiceLocator) =>
                Title = title;
    }
}
