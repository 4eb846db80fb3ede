using System;
using System.Windows.Threading;

namespace Alreto.Common.WPFEssentials.Dialogs.Services
{
    /// <summary>
    /// Wrapper for the Dispatcher object that allows for assignment and subscription locally for a window.
    /// There is zero need for use in other parts of the code but this is the least intrusive way to trigger
    /// UI operations from a non UI thread.
    /// 
    /// <see cref="WindowService"/>
    /// </summary>
    internal class DispatcherService : IDispatcherService
    {
        /// <summary>
        /// Must be set through Assign before either invoke method is called.
        /// </summary>
        private Dispatcher dispatcher;

        public DispatcherService()
        {
        }

        public DispatcherOperation BeginInvokeAsync(DispatcherPriority priority, Action action)
        {
            // The given priority applies on the dispatcher's own thread as well as from others.
            return dispatcher.CheckAccess()
                  ? dispatcher.InvokeAsync(action, priority)
                  : dispatcher.BeginInvoke(priority, action);
        }

        public DispatcherOperation BeginInvoke(DispatcherPriority priority, Action action)
        {
            return dispatcher.BeginInvoke(priority, action);
        }

        public void Assign(Dispatcher dispatcher) => this.dispatcher = dispatcher;
    }
}
