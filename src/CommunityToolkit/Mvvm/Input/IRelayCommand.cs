using System.Windows.Input;

namespace CommunityToolkit.Mvvm.Input;

/// <summary>
/// An <see langword="interface"/> expanding <see cref="ICommand"/> with the ability to raise the
/// <see cref="ICommand.CanExecuteChanged"/> event externally.
/// This allows end users to take full control over the state of a command, when using it in a context
/// outside of a traditional data-binding environment.
/// </summary>
internal interface IRelayCommand : ICommand
{
    /// <summary>
    /// Notifies that the <see cref="ICommand.CanExecute"/> property has changed.
    /// </summary>
    void NotifyCanExecuteChanged();
}
