namespace Alreto.Common.WPFEssentials.Events
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Similar to the GenericEventMessageTo, this object determines where the message
    /// should be sent based on either a specific type or a predicate.
    /// This message is useful for cross platform message subscription / propagation as opposed to
    /// the generic, platform specific event message.
    /// </summary>
    internal class BroadcastedEventMessage : BaseEventMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastedEventMessage"/> class.
        /// </summary>
        public BroadcastedEventMessage()
        {
            // Starts empty rather than null so senders can add types directly. ReceiverPredicate
            // has no default and stays null until it is set.
            ReceiverTypes = new List<Type>();
        }

        /// <summary>
        /// Gets or sets the receiver types.
        /// </summary>
        /// <value>
        /// The receiver types.
        /// </value>
        public List<Type> ReceiverTypes
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the receiver predicate.
        /// </summary>
        /// <value>
        /// The receiver predicate.
        /// </value>
        public Predicate<object> ReceiverPredicate
        {
            get; set;
        }
    }
}
