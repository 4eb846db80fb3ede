using System;
using System.Threading.Tasks;

namespace Alreto.Common.WPFEssentials.Services
{
    /// <summary>
    /// Defines the representation of a <see cref="IWorkerService"/>
    /// </summary>
    public interface IWorkerService
    {
        /// <summary>
        /// Defines the action to be done for the background worker
        /// </summary>
        /// <param name="function">
        /// An asnycronous function
        /// </param>
        /// <param name="minimizableWork">
        /// Defines whether the work can be done in the background
        /// </param>
        /// <param name="notifiableProgress">
        /// A list of <see cref="IProgressService"/> that should be notifies about the progress of the function
        /// </param>
        /// <returns>
        /// A task to await
        /// </returns>
        Task DoWork(Func<Task> function, bool minimizableWork = false, params IProgressService[] notifiableProgress);

        /// <summary>
        /// Defines the work action for background worker
        /// </summary>
        /// <typeparam name="TReturn">
        /// The type of the return
        /// </typeparam>
        /// <param name="function">
        /// An asynchrnous function
        /// </param>
        /// <param name="minimizableWork">
        /// Defines whether the work can be done in the background
        /// </param>
        /// <param name="notifiableProgress">
        /// A list of <see cref="IProgressService"/> that should be notifies about the progress of the function
        /// </param>
        /// <returns>
        /// A task to await, and which represents the return of the provided function
        /// </returns>
        Task<TReturn> DoWork<TReturn>(Func<Task<TReturn>> function,
                                        bool minimizableWork = false,
                                        params IProgressService[] notifiableProgress);
    }
}
