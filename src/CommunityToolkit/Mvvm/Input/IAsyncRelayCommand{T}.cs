namespace CommunityToolkit.Mvvm.Input;

/// <summary>
/// An <see langword="interface"/> expanding <see cref="IAsyncRelayCommand"/> to support input value.
/// </summary>
/// <typeparam name="T">The type of parameter being passed as input to the callbacks.</typeparam>
internal interface IAsyncRelayCommand<in T> : IAsyncRelayCommand, IRelayCommand<T>
{
    /// <summary>
    /// Executes the command using a specified parameter.
    /// </summary>
    /// <param name="parameter">The parameter to use when executing the command.</param>
    /// <returns>A <see cref="System.Threading.Tasks.Task"/> representing the execution status of the operation.</returns>
    System.Threading.Tasks.Task? ExecuteAsync(T? parameter);
}
