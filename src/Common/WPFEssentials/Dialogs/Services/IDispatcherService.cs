/*
 * Contract wrapping a WPF Dispatcher: Assign supplies the dispatcher, and the BeginInvoke methods
 * post an action at a DispatcherPriority and return its DispatcherOperation.
 */
using System;
using System.Windows.Threading;

namespace Alreto.Common.WPFEssentials.Dialogs.Services
{
    public interface IDispatcherService
    {
        void Assign(System.Windows.Threading.Dispatcher dispatcher);

        DispatcherOperation BeginInvoke(DispatcherPriority priority, Action action);

        DispatcherOperation BeginInvokeAsync(DispatcherPriority priority, Action action);
    }
}
