// Stand-in for System.Windows.Interactivity (Blend SDK): the attached trigger collection and the trigger/action
// base types that XAML (Interaction.Triggers) and the Prism stand-in's InteractionRequestTrigger/actions build on.
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/expression/2010/interactivity", "i")]

namespace System.Windows.Interactivity
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    /// <summary>Holds the triggers attached to an element (XAML: i:Interaction.Triggers).</summary>
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersProperty, triggers);
                triggers.Attach(obj);
            }
            return triggers;
        }
    }

    /// <summary>A collection that attaches each of its items to the object the collection is attached to.</summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject where T : DependencyObject, IAttachedObject
    {
        protected AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnItemsChanged;
        }

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            foreach (T item in this) item.Attach(dependencyObject);
        }

        public void Detach()
        {
            foreach (T item in this) item.Detach();
            AssociatedObject = null;
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (T item in e.OldItems) item.Detach();
            if (e.NewItems != null && AssociatedObject != null)
                foreach (T item in e.NewItems) item.Attach(AssociatedObject);
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase> { }

    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction> { }

    /// <summary>An action run by a trigger, with the element the trigger is attached to.</summary>
    public abstract class TriggerAction : Freezable, IAttachedObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        protected abstract void Invoke(object parameter);

        /// <summary>
        /// This stub calls Invoke every time. The Blend SDK's TriggerAction has an IsEnabled
        /// property and skips Invoke while it is false; this stub has no such property.
        /// </summary>
        internal void CallInvoke(object parameter) => Invoke(parameter);

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>A trigger: runs its actions (XAML content) when it fires.</summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable, IAttachedObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        protected TriggerBase()
        {
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// This stub takes any object and rebinds without complaint. The Blend SDK's
        /// TriggerBase.Attach and TriggerAction.Attach throw InvalidOperationException when already
        /// attached to a different object, or when the object does not fit the T of the generic
        /// subclass. Here a mismatched T surfaces only as an InvalidCastException when the typed
        /// AssociatedObject is read.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            Actions.Attach(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            Actions.Detach();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        /// <summary>
        /// This stub runs the actions in collection order and nothing can stop it. The Blend SDK's
        /// TriggerBase first raises PreviewInvoke, whose handlers can cancel the whole run; this
        /// stub has no such event.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions) action.CallInvoke(parameter);
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>Fires when the named event of the source object (SourceObject, else the attached element) is raised.</summary>
    public class EventTrigger : TriggerBase<DependencyObject>
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            "EventName", typeof(string), typeof(EventTrigger), new PropertyMetadata("Loaded", OnSourceChanged));

        public static readonly DependencyProperty SourceObjectProperty = DependencyProperty.Register(
            "SourceObject", typeof(object), typeof(EventTrigger), new PropertyMetadata(null, OnSourceChanged));

        private object _source;
        private EventInfo _event;
        private Delegate _handler;

        public EventTrigger() { }

        public EventTrigger(string eventName)
        {
            EventName = eventName;
        }

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public object SourceObject
        {
            get => GetValue(SourceObjectProperty);
            set => SetValue(SourceObjectProperty, value);
        }

        protected virtual string GetEventName() => EventName;

        protected virtual void OnEvent(EventArgs eventArgs) => InvokeActions(eventArgs);

        protected override void OnAttached() => Subscribe();

        protected override void OnDetaching() => Unsubscribe();

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var trigger = (EventTrigger)d;
            if (trigger.AssociatedObject == null) return;
            trigger.Unsubscribe();
            trigger.Subscribe();
        }

        private void Subscribe()
        {
            _source = SourceObject ?? AssociatedObject;
            string name = GetEventName();
            if (_source == null || string.IsNullOrEmpty(name)) return;
            _event = _source.GetType().GetEvent(name);
            if (_event == null)
            {
                // The attached element lacking the event leaves the trigger idle (its source may be set later);
                // a source object set explicitly must have it.
                if (SourceObject != null) throw new ArgumentException("Event '" + name + "' not found on " + _source.GetType().Name + ".");
                _source = null;
                return;
            }
            MethodInfo invoke = _event.EventHandlerType.GetMethod("Invoke");
            var parameters = invoke.GetParameters();
            if (parameters.Length != 2 || !typeof(EventArgs).IsAssignableFrom(parameters[1].ParameterType))
                throw new ArgumentException("Event '" + name + "' does not have an (object, EventArgs) signature.");
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this,
                typeof(EventTrigger).GetMethod(nameof(OnSourceEvent), BindingFlags.NonPublic | BindingFlags.Instance));
            _event.AddEventHandler(_source, _handler);
        }

        private void Unsubscribe()
        {
            if (_event != null && _source != null) _event.RemoveEventHandler(_source, _handler);
            _event = null;
            _source = null;
            _handler = null;
        }

        private void OnSourceEvent(object sender, EventArgs eventArgs) => OnEvent(eventArgs);
    }
}
