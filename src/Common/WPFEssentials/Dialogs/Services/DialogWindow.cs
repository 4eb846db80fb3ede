/*
 * Dialog window that completes a task with the user's choice, so callers can await the result
 * instead of handling events. A result set through SetDialogResult wins. Closing the window any
 * other way completes the task with Cancel.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Alreto.Common.WPFEssentials.Dialogs.Services
{
    /// <summary>
    /// Basic window implements the IDialogWindow interface using async/await syntax to
    /// avoid callbacks.
    /// </summary>
    internal partial class DialogWindow : Window, IDialogWindow
    {
        private TaskCompletionSource<DialogResults> _completionResultSource;

        public Task<DialogResults> CompletedResult => _completionResultSource.Task;

        public DialogWindow()
        {
            InitializeComponent();
            // RunContinuationsAsynchronously keeps code awaiting the result from running inside
            // SetResult or TrySetResult, and so inside Close.
            _completionResultSource = new TaskCompletionSource<DialogResults>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // TrySetResult does nothing if SetDialogResult already set a result, so a normal close
            // keeps the chosen value.
            _completionResultSource.TrySetResult(DialogResults.Cancel);
        }

        public void SetDialogResult(DialogResults result)
        {
            // SetResult throws if the task is already complete, so call this at most once and
            // before the window closes.
            _completionResultSource.SetResult(result);
            Close();
        }

        object IDialogWindow.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        void IDialogWindow.Show() => Show();
    }
}
