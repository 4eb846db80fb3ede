namespace Alreto.Common.WPFEssentials.EventAggregation
{
    /// <summary>
    /// Defines the EvenAggregator methods to raise and subscribe to events
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// Delivers the message to its handlers.
        /// </summary>
        void RaiseEvent<T>(T message);
        /// <summary>
        /// Queues the message for later delivery.
        /// </summary>
        void PostEvent<T>(T message);
        /// <summary>
        /// Subscribe and Unsubscribe take any object; only the handler interfaces it implements
        /// matter.
        /// </summary>
        void Subscribe(object handler);
        void Unsubscribe(object handler);
    }
}
