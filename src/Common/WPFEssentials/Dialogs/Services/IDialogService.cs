/*
 * Contract for opening a dialog for a given view model asynchronously, resolving to Cancel, Yes or
 * No, with a Closed event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Threading.Tasks;

namespace Alreto.Common.WPFEssentials.Dialogs.Services
{
    public enum DialogResults
    {
        Cancel,
        Yes,
        No
    }
    public interface IDialogService
    {
        public event EventHandler Closed;
        Task<DialogResults> OpenDialogAsync(ObservableObject viewModel);
    }
}
