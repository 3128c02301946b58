// Stand-in for Prism: Prism.Interactivity.InteractionRequest, a view model's request for an interaction with the
// user (a dialog): Raise hands the notification to the view's InteractionRequestTrigger, and the callback gets the
// notification back once the interaction is over.
using System;
using System.Windows.Interactivity;

namespace Prism.Interactivity.InteractionRequest
{
    public interface INotification
    {
        string Title { get; set; }

        object Content { get; set; }
    }

    public interface IConfirmation : INotification
    {
        bool Confirmed { get; set; }
    }

    public class Notification : INotification
    {
        public string Title { get; set; }

        public object Content { get; set; }
    }

    public class Confirmation : Notification, IConfirmation
    {
        public bool Confirmed { get; set; }
    }

    /// <summary>Implemented by a dialog's content or its view model: it gets the notification it shows and the way to
    /// close the dialog.</summary>
    public interface IInteractionRequestAware
    {
        INotification Notification { get; set; }

        Action FinishInteraction { get; set; }
    }

    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(INotification context, Action callback)
        {
            Context = context;
            Callback = callback;
        }

        public INotification Context { get; }

        /// <summary>To be called once the interaction is over.</summary>
        public Action Callback { get; }
    }

    public interface IInteractionRequest
    {
        event EventHandler<InteractionRequestedEventArgs> Raised;
    }

    public class InteractionRequest<T> : IInteractionRequest where T : INotification
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        /// <summary>Asks the view for the interaction; the callback runs with the same notification when it is over.
        /// With no trigger listening, nothing is shown and the callback does not run.</summary>
        public void Raise(T context, Action<T> callback)
        {
            Raised?.Invoke(this, new InteractionRequestedEventArgs(context, () => callback?.Invoke(context)));
        }
    }

    /// <summary>Fires its actions when the InteractionRequest bound to SourceObject is raised.</summary>
    public class InteractionRequestTrigger : EventTrigger
    {
        protected override string GetEventName() => "Raised";
    }
}
