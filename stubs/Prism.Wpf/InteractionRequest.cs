// Stands in for Prism's interaction requests (Prism.Wpf, Prism.Interactivity.InteractionRequest), which no
// registry here serves.
using System;
using System.Windows.Interactivity;

namespace Prism.Interactivity.InteractionRequest
{
    public interface INotification
    {
        string Title { get; set; }

        object Content { get; set; }
    }

    public class Notification : INotification
    {
        public string Title { get; set; }

        public object Content { get; set; }
    }

    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(INotification context, Action callback)
        {
            this.Context = context;
            this.Callback = callback;
        }

        public INotification Context { get; }

        /// <summary>
        /// Calls the callback given to Raise with the context.
        /// </summary>
        public Action Callback { get; }
    }

    /// <summary>
    /// A view model's request to its view; the view's InteractionRequestTrigger handles Raised synchronously.
    /// </summary>
    public class InteractionRequest<T> where T : INotification
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        public void Raise(T context)
        {
            this.Raise(context, c => { });
        }

        public void Raise(T context, Action<T> callback)
        {
            this.Raised?.Invoke(this, new InteractionRequestedEventArgs(context, () => callback(context)));
        }
    }

    /// <summary>
    /// Runs its actions when the InteractionRequest in SourceObject is raised, with the
    /// InteractionRequestedEventArgs as parameter.
    /// </summary>
    public class InteractionRequestTrigger : EventTrigger
    {
        public InteractionRequestTrigger()
        {
            this.EventName = "Raised";
        }
    }
}
