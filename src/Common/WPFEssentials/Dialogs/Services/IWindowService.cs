/*
 * Contract for controlling a WPF window that Assign supplies. It covers closing the window,
 * switching its enabled, minimized and topmost state, owning other windows, and posting actions to
 * its dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Alreto.Common.WPFEssentials.Dialogs.Services
{
    public interface IWindowService
    {
        void Assign(Window window);
        void Close();

        void Disable();

        void Enable();

        void Minimize();
        void BringBack();

        bool GetTopMost();
        void SetTopMost(bool topMost);

        void SetAsAnOwnerFor(Window hosted);

        System.Windows.Threading.DispatcherOperation BeginInvokeFromDispatcher(System.Windows.Threading.DispatcherPriority priority, System.Action action); 
    }
}
