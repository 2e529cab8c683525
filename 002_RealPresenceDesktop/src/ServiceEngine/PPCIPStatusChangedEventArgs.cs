using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries the new pairing/content status reported by the room pairing library and the error
    /// that came with it.
    /// </summary>
    public class PPCIPStatusChangedEventArgs : EventArgs
    {
        public PPCIPStatusChangedEventArgs(PPCIPStatus status, PPCIPError error)
        {
            Status = status;
            Error = error;
        }

        public PPCIPStatus Status
        {
            get;
            private set;
        }

        public PPCIPError Error
        {
            get;
            private set;
        }
    }
}
