using System;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Result of an auto discovery started with "MessageType=startAutoDiscovery"; Cause holds the
    /// reason text (empty when none was sent).
    /// </summary>
    public class AutoDiscoveryEventArgs : EventArgs
    {
        public AutoDiscoveryEventArgs(AutoDiscoveryStatus status, string userID, string cause)
        {
            Status = status;
            UserID = userID;
            Cause = cause;
        }

        public AutoDiscoveryStatus Status
        {
            get;
            private set;
        }

        public string UserID
        {
            get;
            private set;
        }

        public string Cause
        {
            get;
            private set;
        }
    }
}
