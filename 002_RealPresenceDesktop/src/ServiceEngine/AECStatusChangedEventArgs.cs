using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries the new acoustic echo cancellation status.
    /// </summary>
    public class AECStatusChangedEventArgs : EventArgs
    {
        public AECStatusChangedEventArgs(AECStatus status)
        {
            Status = status;
        }

        public AECStatus Status
        {
            get;
            private set;
        }
    }
}
