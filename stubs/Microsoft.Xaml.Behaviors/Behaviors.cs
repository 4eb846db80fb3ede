// Stand-in for Microsoft.Xaml.Behaviors.Wpf, written for this project from the add-in's calls; not the original library.
// The add-in derives AutoSizeColumnsBehavior (Behavior<DataGrid>) and FocusOutBehavior (Behavior<search bar>, with
// its own dependency property) and overrides OnAttached/OnDetaching, reading AssociatedObject. XAML attaches them with
// <i:Interaction.Behaviors><local:X/></i:Interaction.Behaviors>.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "i")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>An object that can be attached to one dependency object at a time.</summary>
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }

    /// <summary>
    /// Base of all behaviors. A Freezable so that bindings on its own dependency properties get the
    /// inheritance context (DataContext) of the element its collection is set on.
    /// </summary>
    public abstract class Behavior : Freezable, IAttachedObject
    {
        private DependencyObject _associatedObject;
        private readonly Type _associatedType;

        internal Behavior(Type associatedType)
        {
            _associatedType = associatedType ?? throw new ArgumentNullException(nameof(associatedType));
        }

        /// <summary>The type of object this behavior can be attached to.</summary>
        protected Type AssociatedType => _associatedType;

        /// <summary>The object this behavior is attached to, or null.</summary>
        protected DependencyObject AssociatedObject
        {
            get
            {
                ReadPreamble();
                return _associatedObject;
            }
        }

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        /// <summary>Called after the behavior is attached to AssociatedObject.</summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>Called when the behavior is being detached, while AssociatedObject is still set.</summary>
        protected virtual void OnDetaching()
        {
        }

        /// <summary>Attaches to the given object. Attaching again to the same object does nothing.</summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, _associatedObject))
                return;
            if (_associatedObject != null)
                throw new InvalidOperationException("This behavior is already attached to another object.");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException(
                    $"{GetType().Name} can be attached only to {_associatedType.Name}, not to {dependencyObject.GetType().Name}.");

            WritePreamble();
            _associatedObject = dependencyObject;
            WritePostscript();
            if (dependencyObject != null)
                OnAttached();
        }

        /// <summary>Detaches from the current object, if any.</summary>
        public void Detach()
        {
            if (_associatedObject == null)
                return;
            OnDetaching();
            WritePreamble();
            _associatedObject = null;
            WritePostscript();
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>A behavior that can be attached only to objects of type T.</summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>
    /// The behaviors of one element. Behaviors added while the collection is attached are attached at once;
    /// removed ones are detached.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>, IAttachedObject
    {
        private DependencyObject _associatedObject;
        // Snapshot of the items, to know which ones a Reset or Remove took away.
        private readonly List<Behavior> _snapshot = new List<Behavior>();

        internal BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        public DependencyObject AssociatedObject => _associatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, _associatedObject))
                return;
            if (_associatedObject != null)
                throw new InvalidOperationException("This collection is already attached to another object.");
            _associatedObject = dependencyObject;
            if (dependencyObject == null)
                return;
            foreach (var behavior in this)
                behavior.Attach(dependencyObject);
        }

        public void Detach()
        {
            foreach (var behavior in this)
                behavior.Detach();
            _associatedObject = null;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var current = new List<Behavior>(this);
            foreach (var old in _snapshot)
            {
                if (!current.Contains(old))
                    old.Detach();
            }
            foreach (var behavior in current)
            {
                if (_snapshot.Contains(behavior))
                    continue;
                if (current.IndexOf(behavior) != current.LastIndexOf(behavior))
                    throw new InvalidOperationException("The same behavior cannot be added twice.");
                if (_associatedObject != null)
                    behavior.Attach(_associatedObject);
            }
            _snapshot.Clear();
            _snapshot.AddRange(current);
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    /// <summary>Owner of the attached Behaviors collection.</summary>
    public static class Interaction
    {
        // Registered under another name than "Behaviors" so that XAML goes through GetBehaviors, which creates the
        // collection on first use, instead of reading the (empty) property value directly.
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction),
            new FrameworkPropertyMetadata(null, OnBehaviorsChanged));

        /// <summary>The behaviors of the given element; created and attached to it on first use.</summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        private static void OnBehaviorsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var oldCollection = (BehaviorCollection)e.OldValue;
            var newCollection = (BehaviorCollection)e.NewValue;
            if (ReferenceEquals(oldCollection, newCollection))
                return;
            if (oldCollection?.AssociatedObject != null)
                oldCollection.Detach();
            if (newCollection != null && obj != null)
            {
                if (newCollection.AssociatedObject != null)
                    throw new InvalidOperationException("This behavior collection is already in use on another element.");
                newCollection.Attach(obj);
            }
        }
    }
}
