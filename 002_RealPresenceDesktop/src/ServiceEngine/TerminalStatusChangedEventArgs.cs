using System;
using RealPresenceDesktop.XMLAPI.request;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries a terminal status notification from call control as it was received.
    /// </summary>
    public class TerminalStatusChangedEventArgs : EventArgs
    {
        public TerminalStatusChangedEventArgs(TerminalStatusChangedReq terminalStatus)
        {
            TerminalStatus = terminalStatus;
        }

        public TerminalStatusChangedReq TerminalStatus
        {
            get;
            private set;
        }
    }
}
