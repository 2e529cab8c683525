using System;

namespace RealPresenceDesktop.Model.PipelineAction
{
    /// <summary>
    /// The text of one pipeline progress or error notice.
    /// </summary>
    public class PipelineActionNotificationEventArgs : EventArgs
    {
        public PipelineActionNotificationEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
