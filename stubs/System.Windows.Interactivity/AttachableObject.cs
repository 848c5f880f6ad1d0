// Stands in for the attach mechanics of System.Windows.Interactivity (Blend SDK), which no registry here serves.
// Triggers, actions and behaviors are Freezables kept in FreezableCollections, so that they get the element
// they are attached to as inheritance context and their bindings see its DataContext.
using System.Collections.Specialized;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    public abstract class AttachableObject : Animatable
    {
        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            this.AssociatedObject = dependencyObject;
            this.OnAttached();
        }

        public void Detach()
        {
            this.OnDetaching();
            this.AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(this.GetType());
        }
    }

    /// <summary>
    /// Attaches its items to the collection's element, also those added after the collection was attached.
    /// </summary>
    public class AttachableCollection : FreezableCollection<AttachableObject>
    {
        private DependencyObject associatedObject;

        public AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += this.OnCollectionChanged;
        }

        internal void Attach(DependencyObject dependencyObject)
        {
            this.associatedObject = dependencyObject;
            foreach (var item in this)
            {
                item.Attach(dependencyObject);
            }
        }

        internal void Detach()
        {
            foreach (var item in this)
            {
                item.Detach();
            }
            this.associatedObject = null;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.associatedObject == null)
            {
                return;
            }
            foreach (AttachableObject item in e.OldItems ?? new AttachableObject[0])
            {
                item.Detach();
            }
            foreach (AttachableObject item in e.NewItems ?? new AttachableObject[0])
            {
                item.Attach(this.associatedObject);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new AttachableCollection();
        }
    }

    /// <summary>
    /// The attached Interaction.Triggers and Interaction.Behaviors collections, created on first get.
    /// </summary>
    public static class Interaction
    {
        // Registered under other names, so that XAML fills the collections through GetTriggers and GetBehaviors.
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(AttachableCollection), typeof(Interaction));

        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(AttachableCollection), typeof(Interaction));

        public static AttachableCollection GetTriggers(DependencyObject obj)
        {
            return GetCollection(obj, TriggersProperty);
        }

        public static AttachableCollection GetBehaviors(DependencyObject obj)
        {
            return GetCollection(obj, BehaviorsProperty);
        }

        private static AttachableCollection GetCollection(DependencyObject obj, DependencyProperty property)
        {
            var collection = (AttachableCollection)obj.GetValue(property);
            if (collection == null)
            {
                collection = new AttachableCollection();
                obj.SetValue(property, collection);
                collection.Attach(obj);
            }
            return collection;
        }
    }
}
