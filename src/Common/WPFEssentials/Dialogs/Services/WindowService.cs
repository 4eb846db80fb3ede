namespace Alreto.Common.WPFEssentials.Dialogs.Services
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    internal class WindowService : IWindowService
    {
        #region Fields
        private Window _window;
        #endregion


        #region Properties

        /// <summary>
        /// Gets the window.
        /// </summary>
        /// <value>
        /// The window.
        /// </value>
        private Window Window
        {
            get => _window;
            set
            {
                // Any assignment sets IsInitialized, and only the window's Closed handler clears
                // it.
                this.IsInitialized = true;
                _window = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialized { get; set; }
        #endregion


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowService"/> class.
        /// </summary>
        public WindowService()
        {
            IsInitialized = false;
        }
        #endregion


        #region Methods

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close() => Window.Close();

        /// <summary>
        /// Disables this instance of the object
        /// </summary>
        public void Disable() => this.BeginInvokeFromDispatcher(DispatcherPriority.Send, () => Window.IsEnabled = false);

        /// <summary>
        /// Enables the object
        /// </summary>
        public void Enable() => this.BeginInvokeFromDispatcher(DispatcherPriority.Send, () => Window.IsEnabled = true);
        /// <summary>
        /// Send is the highest dispatcher priority, so this runs ahead of other queued work.
        /// </summary>
        public void Minimize() => this.BeginInvokeFromDispatcher(DispatcherPriority.Send, () => Window.WindowState = WindowState.Minimized);

        /// <summary>
        /// Begins the invoke from dispatcher.
        /// </summary>
        /// <param name="priority">The priority.</param>
        /// <param name="action">The action.</param>
        /// <returns></returns>
        public DispatcherOperation BeginInvokeFromDispatcher(DispatcherPriority priority, Action action)
        {
            try
            {
                // Returns null when no window is assigned or the assigned window has closed, so
                // queued UI actions are silently skipped.
                if (_window == null)
                {
                    return null;
                }

                // Wraps a fresh DispatcherService around the window's own dispatcher on every
                // call.
                var dispatcherService = new DispatcherService();
                dispatcherService.Assign(_window.Dispatcher);

                // This is to address the intermittent crash that occurs during the shutdown of the app
                return dispatcherService.BeginInvoke(priority, action);
            }
            catch
            {
                // Any failure is reported as null, the same as having no window.
                return null;
            }
        }

        /// <summary>
        /// Assigns the specified window.
        /// </summary>
        /// <param name="window">The window.</param>
        public void Assign(Window window)
        {
            // Detaches from the previous window so that its later close cannot clear the new one.
            if (_window != null)
            {
                _window.Closed -= Window_Closed;
            }

            Window = window;

            if (_window != null)
            {
                _window.Closed += Window_Closed;
            }
        }

        /// <summary>
        /// Handles the Closed event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Dropping the reference makes later dispatched calls return null.
            _window = null;
            IsInitialized = false;
        }

        /// <summary>
        /// Brings to front.
        /// </summary>
        private void BringToFront()
        {
            if (_window == null)
            {
                return;
            }

            // A hidden window is shown before it is restored and activated.
            if (!Window.IsVisible)
            {
                Window.Show();
            }

            if (Window.WindowState == WindowState.Minimized)
            {
                Window.WindowState = WindowState.Normal;
            }

            Window.Activate();
            // Switching Topmost on and then off raises the window above others without leaving it
            // pinned on top.
            Window.Topmost = true; // important
            Window.Topmost = false; // important
            Window.Focus(); // important
        }

        /// <summary>
        /// These access Window directly, not through the dispatcher, so they need the window's
        /// thread and an assigned window.
        /// </summary>
        public bool GetTopMost() => Window.Topmost;
        public void SetTopMost(bool topMost) => Window.Topmost = topMost;

        public void BringBack()
        {
            this.BeginInvokeFromDispatcher(DispatcherPriority.Send, () =>
            {
                // A maximized window stays maximized. Any other state, including minimized,
                // becomes normal.
                Window.WindowState = Window.WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
                this.BringToFront();
            });
        }

        public void SetAsAnOwnerFor(Window hosted)
        {
            // Before any window is assigned, this sets a null owner.
            hosted.Owner = Window;
        }
        #endregion
    }
}
