/*
 * Holds a pipeline stage's name and its two notice events, which concrete stages raise from Do.
 * ForwardNotifications chains a sub-stage's notices into this stage's events, so a listener on the
 * outer stage hears every nested stage.
 */
using System;

namespace RealPresenceDesktop.Model.PipelineAction
{
    /// <summary>
    /// Name and notifications shared by the pipeline stages.
    /// </summary>
    public abstract class PipelineStageBase : IPipelineStage
    {
        private readonly string _name;

        protected PipelineStageBase(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        public event EventHandler<PipelineActionNotificationEventArgs> ActionNotification;

        public event EventHandler<PipelineActionNotificationEventArgs> ErrorNotification;

        public abstract bool Do();

        public abstract void Undo();

        protected void RaiseActionNotification(string message)
        {
            // Copying the delegate first keeps a listener that unsubscribes between the check and
            // the call from causing a null call.
            EventHandler<PipelineActionNotificationEventArgs> handler = ActionNotification;
            if (handler != null)
            {
                handler(this, new PipelineActionNotificationEventArgs(message));
            }
        }

        protected void RaiseErrorNotification(string message)
        {
            EventHandler<PipelineActionNotificationEventArgs> handler = ErrorNotification;
            if (handler != null)
            {
                handler(this, new PipelineActionNotificationEventArgs(message));
            }
        }

        /// <summary>
        /// Sub-stage notices travel up to the listeners of this stage.
        /// </summary>
        protected void ForwardNotifications(IPipelineStage subStage)
        {
            // The message is re-raised with this stage as sender. These lambdas can never be
            // unsubscribed, so forwarding the same sub-stage twice delivers each notice twice.
            subStage.ActionNotification += (sender, args) => RaiseActionNotification(args.Message);
            subStage.ErrorNotification += (sender, args) => RaiseErrorNotification(args.Message);
        }
    }
}
