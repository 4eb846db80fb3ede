/*
 * Base for dialog view models: it holds a title and closes a dialog window by handing it a result.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Alreto.Common.WPFEssentials.Dialogs.Services
{
    public abstract class DialogViewModelBase : ObservableObject
    {
        public string Title { get; set; }

        protected DialogViewModelBase(string title) => Title = title;

        /// <summary>
        /// Passes the result to the window, which completes its awaited task and closes.
        /// </summary>
        public void CloseDialogWithResult(IDialogWindow dialog, DialogResults result) =>
            dialog.SetDialogResult(result);
    }
}
