namespace CommunityToolkit.Mvvm.Input;

/// <summary>
/// An <see langword="interface"/> expanding <see cref="IRelayCommand"/> to support input value.
/// </summary>
/// <typeparam name="T">The type of parameter being passed as input to the callbacks.</typeparam>
internal interface IRelayCommand<in T> : IRelayCommand
{
    /// <summary>
    /// Determines whether the command can execute in its current state.
    /// </summary>
    /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to <see langword="null"/>.</param>
    /// <returns>
    /// <see langword="true"/> if this command can be executed;
    /// otherwise <see langword="false"/>.
    /// </returns>
    bool CanExecute(T? parameter);

    /// <summary>
    /// Defines the method to be called when the command is invoked.
    /// </summary>
    /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to <see langword="null"/>.</param>
    void Execute(T? parameter);
}
