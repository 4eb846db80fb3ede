namespace Alreto.Common.WPFEssentials.EventAggregation
{
    /// <summary>
    /// Defines the most simple implementation to handle an event in the EventAggregation
    /// </summary>
    /// <typeparam name="T">
    /// Generic Type defines the type of event
    /// </typeparam>
    internal interface ICanHandle<T>
    {
        /// <summary>
        /// Called with each event of type T that reaches this handler.
        /// </summary>
        void Handle(T @event);
    }
}
