using CommunityToolkit.Mvvm.ComponentModel;

using System;

namespace Alreto.Common.WPFEssentials.Extendables
{
    /// <summary>
    /// Base for any objects that want to listen to or send a global event message.
    /// </summary>
    public abstract class EventAggregatedObject : ObservableObject, IDisposable
    {
        /// <summary>
        /// All the classes that get inherited from this base need to implement this 
        /// </summary>
        protected abstract void OnDispose();

        #region Properties

        /// <summary>
        /// Protected constructor because have to always be inherited.
        /// An event aggregated object needs an event aggregation service
        /// </summary>
        /// <param name="eventAggregator"></param>
        protected EventAggregatedObject(
            EventAggregation.IEventAggregator eventAggregator) =>
                EventAggregator = eventAggregator;

        /// <summary>
        /// gets or sets the local event aggregation service reference
        /// </summary>
        public EventAggregation.IEventAggregator EventAggregator
        {
            // Subscribe and unsubscribe both use the current value of this property, so replacing
            // it after subscribing makes Dispose unsubscribe from the new aggregator, not from the
            // one that holds this object.
            get; set;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Enables the event aggregated object to subscribe to the event aggregation 
        /// service
        /// </summary>
        protected void SubscribeToEventSystem() =>
            EventAggregator.Subscribe(this);

        /// <summary>
        /// Enables the event aggregated object to unsubscribe from the event aggregation 
        /// service.
        /// Needs to be called before this object is disposed to avoid memory leaks.
        /// </summary>
        public virtual void UnSubscribeFromEventSystem() =>
            EventAggregator.Unsubscribe(this);

        /// <summary>
        /// Unsubscribes from the event aggregation service and calls the OnDispose function
        /// to clean up the derived class
        /// </summary>
        public void Dispose()
        {
            // Unsubscribe runs first so the aggregator stops dispatching to this object before the
            // derived class tears down its state.
            UnSubscribeFromEventSystem();
            OnDispose();
        }
        #endregion
    }
}
