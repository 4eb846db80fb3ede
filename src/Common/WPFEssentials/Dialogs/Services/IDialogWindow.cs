/*
 * Window abstraction that exposes an awaitable DialogResults task, a setter for that result, a
 * DataContext and Show.
 */
using System.Threading.Tasks;

namespace Alreto.Common.WPFEssentials.Dialogs.Services
{
    public interface IDialogWindow
    {
        Task<DialogResults> CompletedResult { get; }

        void SetDialogResult(DialogResults result);
        public object DataContext { get; set; }

        void Show();
    }
}
