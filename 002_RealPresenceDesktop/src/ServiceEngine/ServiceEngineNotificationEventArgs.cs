using System;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries one notification object received from an engine (an XMLAPI request read by a
    /// skeleton, or a CCE event); the dispatcher picks the handler by the object's exact type.
    /// </summary>
    public class ServiceEngineNotificationEventArgs : EventArgs
    {
        public ServiceEngineNotificationEventArgs(object xmlEvent)
        {
            this.xmlEvent = xmlEvent;
        }

        public object xmlEvent
        {
            get;
            private set;
        }
    }
}
