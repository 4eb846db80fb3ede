/*
 * Abstract base for notifying centers over a value of type T. Subclasses supply the value, its
 * change event, initialization and pause handling, and can publish an event through the aggregator
 * on the UI dispatcher.
 */
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Windows.Threading;

namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    public abstract class NotifyingCenter<T> : ObservableObject, IPropertyNotifyingService<T>
    {
        IWindowService _windowService;
        IEventAggregator _eventAggregator;

        public NotifyingCenter(IWindowService windowService, IEventAggregator eventAggregator)
        {
            _windowService = windowService;
            _eventAggregator = eventAggregator;
        }

        public abstract T NotifiableObject { get; set; }
        public abstract event EventHandler<T> NotifiableObjectChanged;
        public abstract void InitializeNotifiableObject();
        public abstract void Pause();
        public abstract void Unpause();

        /// <summary>
        /// The method's own type parameter T is separate from the class's T, so any payload can be
        /// published. It is queued at Send priority rather than raised on the calling thread.
        /// </summary>
        protected void RaiseEventInUiThread<T>(T eventBag)
        {
            void publishEvent() => _eventAggregator.RaiseEvent(eventBag);
            _windowService.BeginInvokeFromDispatcher(DispatcherPriority.Send, publishEvent);
        }
    }
}
