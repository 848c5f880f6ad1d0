// Stands in for the triggers, actions and behaviors of System.Windows.Interactivity (Blend SDK), which no
// registry here serves.
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Runs its actions, in the order added, when the CLR event named EventName is raised by SourceObject, or
    /// by the element the trigger is attached to when SourceObject is not set. The event's args are the
    /// actions' parameter.
    /// </summary>
    [ContentProperty("Actions")]
    public class EventTrigger : AttachableObject
    {
        public static readonly DependencyProperty SourceObjectProperty = DependencyProperty.Register(
            "SourceObject", typeof(object), typeof(EventTrigger), new PropertyMetadata(null, (d, e) => ((EventTrigger)d).HookSource()));

        private static readonly DependencyProperty ActionsProperty =
            DependencyProperty.Register("Actions", typeof(AttachableCollection), typeof(EventTrigger));

        private object source;

        private EventInfo sourceEvent;

        private Delegate handler;

        public EventTrigger()
        {
            this.SetValue(ActionsProperty, new AttachableCollection());
        }

        /// <summary>
        /// EventName is a plain property that is read only when the source is hooked, so changing
        /// it later moves no handler. In Blend it is a dependency property, and a change
        /// re-registers the handler.
        /// </summary>
        public string EventName { get; set; }

        public object SourceObject
        {
            get { return this.GetValue(SourceObjectProperty); }
            set { this.SetValue(SourceObjectProperty, value); }
        }

        public AttachableCollection Actions
        {
            get { return (AttachableCollection)this.GetValue(ActionsProperty); }
        }

        protected override void OnAttached()
        {
            this.Actions.Attach(this.AssociatedObject);
            this.HookSource();
        }

        protected override void OnDetaching()
        {
            this.UnhookSource();
            this.Actions.Detach();
        }

        private void HookSource()
        {
            this.UnhookSource();
            if (this.AssociatedObject == null)
            {
                return;
            }
            // A SourceObject that is bound but still null (no DataContext yet) hooks nothing.
            var target = this.ReadLocalValue(SourceObjectProperty) == DependencyProperty.UnsetValue ? this.AssociatedObject : this.SourceObject;
            if (target == null)
            {
                return;
            }
            var eventInfo = target.GetType().GetEvent(this.EventName);
            if (eventInfo == null)
            {
                throw new ArgumentException($"{target.GetType()} has no event {this.EventName}.");
            }
            var onEvent = typeof(EventTrigger).GetMethod(nameof(this.OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            this.handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, onEvent);
            eventInfo.AddEventHandler(target, this.handler);
            this.source = target;
            this.sourceEvent = eventInfo;
        }

        private void UnhookSource()
        {
            if (this.source != null)
            {
                this.sourceEvent.RemoveEventHandler(this.source, this.handler);
                this.source = null;
            }
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (TriggerAction action in this.Actions)
            {
                action.CallInvoke(e);
            }
        }
    }

    public abstract class TriggerAction : AttachableObject
    {
        internal void CallInvoke(object parameter)
        {
            // Every action runs here, because this stub has no IsEnabled. Blend's TriggerAction
            // skips Invoke when IsEnabled is false.
            this.Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            // An element of the wrong type is accepted when attached and fails only here, with an
            // InvalidCastException. Blend's Attach rejects it at once with an
            // InvalidOperationException.
            get { return (T)base.AssociatedObject; }
        }
    }

    public abstract class Behavior<T> : AttachableObject where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
