using System.ComponentModel;
using System;

namespace CommunityToolkit.Mvvm.Input;

/// <summary>
/// An <see langword="interface"/> expanding <see cref="IRelayCommand"/> to support asynchronous operations.
/// </summary>
internal interface IAsyncRelayCommand : IRelayCommand, INotifyPropertyChanged
{
    /// <summary>
    /// Gets the tracking <see cref="System.Threading.Tasks.Task"/> for the last executed operation, if available.
    /// </summary>
    System.Threading.Tasks.Task? ExecutionTask { get; }

    /// <summary>
    /// Gets a value indicating whether the current command supports cancellation.
    /// </summary>
    bool CanBeCanceled { get; }

    /// <summary>
    /// Gets a value indicating whether cancellation has been requested for the current operation.
    /// </summary>
    bool IsCancellationRequested { get; }

    /// <summary>
    /// Gets a value indicating whether an asynchronous operation is currently being executed.
    /// </summary>
    bool IsRunning { get; }

    /// <summary>
    /// Executes the command using a specified parameter.
    /// </summary>
    /// <param name="parameter">The parameter to use when executing the command.</param>
    /// <returns>A <see cref="System.Threading.Tasks.Task"/> representing the execution status of the operation.</returns>
    System.Threading.Tasks.Task? ExecuteAsync(object parameter);

    /// <summary>
    /// Requests cancellation for the current operation (if running).
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown if the current instance does not support cancellation.</exception>
    void Cancel();
}
