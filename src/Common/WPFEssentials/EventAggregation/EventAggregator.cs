/*
 * Delivers messages by reflection over ICanHandle<> interfaces. Subscribe stores one Action<X>
 * delegate, bound to the subscriber, for each ICanHandle<X> it implements. RaiseEvent and
 * PostEvent then let Dispatch call each stored delegate of type Action<T>. Both use the
 * SynchronizationContext captured at construction, or run on the caller's thread if there was
 * none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Alreto.Common.WPFEssentials.EventAggregation
{
    /// <summary>
    /// The eventAggregator with basic subscribe and publish functionality.
    /// </summary>
    internal class EventAggregator : IEventAggregator
    {
        #region Fields

        /// <summary>
        /// Holds one bound delegate per handled message type per subscriber.
        /// </summary>
        private readonly List<Delegate> _eventHandlers = new List<Delegate>();
        private readonly List<object> _handlers = new List<object>();
        /// <summary>
        /// Captured once, so an aggregator built on the UI thread delivers there even for messages
        /// published from other threads.
        /// </summary>
        private readonly SynchronizationContext _mSynchronizationContext;

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventAggregator"/> class.
        /// </summary>
        public EventAggregator() => _mSynchronizationContext = SynchronizationContext.Current;


        #endregion


        #region Methods

        public void RaiseEvent<T>(T messageEvent)
        {
            // A null message is dropped without notifying anyone.
            if(messageEvent == null)
            {
                return;
            }

            if(_mSynchronizationContext != null)
            {
                // Send blocks the publisher until all handlers have run on the captured context.
                _mSynchronizationContext.Send(m => Dispatch((T)m), messageEvent);
            }
            else
            {
                Dispatch(messageEvent);
            }
        }

        public void PostEvent<T>(T message)
        {
            if(message == null)
            {
                return;
            }

            if(_mSynchronizationContext != null)
            {
                // Post queues delivery and returns at once. Without a context, the else branch
                // delivers synchronously, just like RaiseEvent.
                _mSynchronizationContext.Post(m => Dispatch((T)m), message);
            }
            else
            {
                Dispatch(message);
            }
        }

        private void Dispatch<T>(T message)
        {
            if(message == null)
            {
                throw new ArgumentNullException("message", "message is null");
            }
            // Copies the matching delegates first, so a handler that subscribes or unsubscribes
            // during delivery does not alter the list being enumerated. Matching uses the T of the
            // publishing call.
            var eventHandlers = _eventHandlers.OfType<Action<T>>().ToList();

            foreach(var eventHandler in eventHandlers)
            {
                eventHandler(message);
            }
        }

        /// <summary>
        /// Provides means to subscribe to the event aggregator system.
        /// Subscription is based on the ICanHandle interfaces the handler implements.
        /// </summary>
        /// <param name="handler"></param>
        public void Subscribe(object handler)
        {
            // A repeat subscription is ignored. The handler must not be null, because GetType is
            // called on it.
            if(_handlers.Contains(handler))
            {
                return;
            }

            var interfaces = handler.GetType()
                .GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICanHandle<>));

            var interfaceType = typeof(ICanHandle<>);
            // Only the name of the interface's first method is used; the handler's method is found
            // by that name.
            var method = interfaceType.GetMethods().First();

            var interfaceTypes = interfaces.ToList();
            if(!interfaceTypes.Any())
            {
                return;
            }

            // Recorded only if it implements at least one ICanHandle<>; otherwise nothing is
            // stored.
            _handlers.Add(handler);
            foreach(var @interface in interfaceTypes)
            {
                var genericArgument = @interface.GetGenericArguments()[0];
                // Looks for a public method with that name and one parameter of the message type.
                // A private explicit interface implementation is not found, so no delegate is
                // added for that type.
                var methodInfo = handler.GetType().GetMethod(method.Name, new Type[] { genericArgument });

                var actionType = typeof(Action<>).MakeGenericType(genericArgument);

                if(methodInfo != null)
                {
                    _eventHandlers.Add(Delegate.CreateDelegate(actionType, handler, methodInfo));
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the event aggregator system.
        /// Removal is based on the ICanHandle interfaces the handler implements.
        /// </summary>
        /// <param name="handler"></param>
        public void Unsubscribe(object handler)
        {
            if(!_handlers.Contains(handler))
            {
                return;
            }

            var interfaces = handler.GetType()
                .GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICanHandle<>));
            var interfaceType = typeof(ICanHandle<>);

            var method = interfaceType.GetMethods().First();
            foreach(var @interface in interfaces)
            {
                var genericArgument = @interface.GetGenericArguments()[0];

                // Removes this handler's delegates that match the method name and take this
                // message type.
                _eventHandlers.RemoveAll(d => d.Target == handler
                                              && d.Method.Name == method.Name
                                              && d.Method.GetParameters()
                                                  .Select(pinfo => pinfo.ParameterType)
                                                  .Contains(genericArgument));
            }
            _handlers.Remove(handler);
        }
        #endregion
    }
}
