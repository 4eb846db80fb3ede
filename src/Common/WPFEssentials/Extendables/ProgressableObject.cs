namespace Alreto.Common.WPFEssentials.Extendables
{
    using Alreto.Common.WPFEssentials.Dialogs.Services;
    using Alreto.Common.WPFEssentials.EventAggregation;
    using Alreto.Common.WPFEssentials.Services;

    /// <summary>
    /// Base object for any parent object that has intentions of having a 'child' progress service.
    /// The 'child' progress service is a progress service created on demand within the parent.
    /// </summary>
    public class ProgressableObject : EventAggregatedObject
    {
        #region Fields

        protected IWindowService _windowService;
        protected IDispatcherService _dispatcherService;

        protected IProgressServiceLocator _progressServiceLocator;
        protected IEventAggregator _eventAggregator;
        protected ProgressViewModel progressVM;
        #endregion


        #region Properties

        /// <summary>
        /// Gets or sets the progress VM.
        /// </summary>
        /// <value>
        /// The progress VM.
        /// </value>
        public ProgressViewModel ProgressVM
        {
            get => progressVM;
            set => SetProperty(ref progressVM, value);
        }
        #endregion


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressableObject"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="windowService">The window service.</param>
        /// <param name="dispatcherService">The dispatcher service.</param>
        /// <param name="progressServiceLocator">The progress service locator.</param>
        public ProgressableObject(IEventAggregator eventAggregator,
            IWindowService windowService,
            IDispatcherService dispatcherService,
            IProgressServiceLocator progressServiceLocator) : base(eventAggregator)
        {
            // init progress service
            progressVM = new ProgressViewModel();

            _windowService = windowService;
            _dispatcherService = dispatcherService;
            _eventAggregator = eventAggregator;
            _progressServiceLocator = progressServiceLocator;
            // Both registrations pass only the runtime type, so nothing here tells two live
            // instances of the same derived class apart.
            _progressServiceLocator.CreateCancellationService(this.GetType());
            // Callbacks in order: show progress; hide it and clear IsCancellable so the next run
            // starts non-cancellable; allow cancelling; report progress.
            _progressServiceLocator.CreateProgressService
                                            (this.GetType(),
                                            () => ProgressVM.IsVisible = true,
                                            () => { ProgressVM.IsVisible = false; ProgressVM.IsCancellable = false; },
                                            () => { this.progressVM.IsCancellable = true; },
                                            ReportProgress);
        }


        #endregion


        #region Methods

        /// <summary>
        /// Unsubscribe the ProgressableObject from progress services
        /// </summary>
        public void UnSubscribeFromProgressServiceLocator()
        {
            _progressServiceLocator.RemoveCancellationService(this.GetType());
            _progressServiceLocator.RemoveProgressService(this.GetType());
        }

        /// <summary>
        /// Reports progress using the UpdatableProgress parameter.
        /// </summary>
        /// <param name="e">The UpdatableProgress</param>
        private void ReportProgress(UpdatableProgress e)
        {
            // A null report resets the text and switches to the spinner. ProgressValue keeps its
            // last number.
            if (e == null)
            {
                this.ProgressVM.Text = "";
                this.ProgressVM.IsIndeterminate = true;
                this.ProgressVM.StringValue = "";
                return;
            }
            if (string.IsNullOrWhiteSpace(e.StatusMessage))
            {
                this.ProgressVM.Text = string.Empty;
            }
            else
            {
                this.ProgressVM.Text = e.StatusMessage;
            }

            // A total of zero or less falls back to the spinner, which also avoids dividing by
            // zero.
            if (e.UpdatableTotalCount > 0)
            {
                // if a count is available then use it
                this.ProgressVM.IsIndeterminate = false;
                this.ProgressVM.StringValue = string.Format("{0} of {1} {2}",
                    e.UpdatablesDone, e.UpdatableTotalCount, e.UpdatableName);

                // The cast avoids integer division. For example, 3 done of 12 gives 25, where int
                // division would give 0.
                this.ProgressVM.ProgressValue = ((double)e.UpdatablesDone / e.UpdatableTotalCount) * 100;
            }
            else
            {

                // else just draw the rotating spinner
                this.ProgressVM.StringValue = string.Empty;
                this.ProgressVM.IsIndeterminate = true;

            }
        }

        /// <summary>
        /// Hides progress even when the locator returns no cancellation service for this type.
        /// </summary>
        protected void Cancel()
        {
            var cancellationService = _progressServiceLocator.GetCancellationService(this.GetType());
            cancellationService?.Cancel();
            progressVM.IsVisible = false;
        }

        /// <summary>
        /// Called when [dispose].
        /// </summary>
        protected override void OnDispose()
        {
            // Runs after the base Dispose has already unsubscribed from the event aggregator.
            UnSubscribeFromProgressServiceLocator();
        }
        #endregion
    }
}
