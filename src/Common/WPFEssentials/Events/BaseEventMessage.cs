namespace Alreto.Common.WPFEssentials.Events
{
    /// <summary>
    /// Base for any event that will go through the event aggregation service.
    /// </summary>
    internal class BaseEventMessage
    {
        /// <summary>
        /// The CTOR initialized all the properties to avoid null reference exception in the future.
        /// </summary>
        public BaseEventMessage()
        {
            // Placeholders instead of null, so readers can dereference EventBag and Sender without
            // checks. Each is a bare object carrying no data.
            EventBag = new object();
            Sender = new object();
        }

        /// <summary>
        /// Gets or sets the event bag.
        /// </summary>
        /// <value>
        /// The event bag.
        /// </value>
        public object EventBag
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the sender.
        /// </summary>
        /// <value>
        /// The sender.
        /// </value>
        public object Sender
        {
            get; set;
        }
    }
}
