using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Threading.Tasks;

namespace Alreto.Common.WPFEssentials.Dialogs.Services
{
    /// <summary>
    /// The dialog service that allows for view/viewmodel separation by allowing for an observable object
    /// to open a DialogWindow directly without the need of applying in the view file.
    /// 
    /// This best works with a top level container as the view.
    /// </summary>
    internal class DialogService : IDialogService
    {
        public event EventHandler Closed;

        public DialogService()
        {
        }

        public async Task<DialogResults> OpenDialogAsync(ObservableObject viewModel)
        {
            var dialog = new DialogWindow
            {
                DataContext = viewModel
            };
            // Closed is relayed with the dialog window as sender.
            dialog.Closed += Window_Closed;

            // ShowDialog blocks until the window closes, so OnClosed has already completed the
            // task before it is awaited.
            dialog.ShowDialog();
            return await dialog.CompletedResult;
        }

        private void Window_Closed(object sender, EventArgs e) => Closed?.Invoke(sender, e);
    }
}
