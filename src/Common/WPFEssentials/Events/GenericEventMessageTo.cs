using System;

namespace Alreto.Common.WPFEssentials.Events
{
    /// <summary>
    /// Object that is suppose to be sent through the system.
    /// This is created specifically for the WPF UI platform.
    /// 
    /// The receiver predicate allows for parsing how to receive information back.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class GenericEventMessageTo<T> : BaseEventMessage
    {
        /// <summary>
        /// Gets or sets the receiver predicate.
        /// </summary>
        /// <value>
        /// The receiver predicate.
        /// </value>
        public Predicate<T> ReceiverPredicate
        {
            // Null unless the sender sets it. It is typed on T, unlike the object predicate on
            // BroadcastedEventMessage.
            get; set;
        }
    }
}
