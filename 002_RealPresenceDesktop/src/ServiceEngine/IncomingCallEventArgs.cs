using System;
using RealPresenceDesktop.XMLAPI.request;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries an incoming call notification from call control as it was received.
    /// </summary>
    public class IncomingCallEventArgs : EventArgs
    {
        public IncomingCallEventArgs(IncomingCallReq incomingCall)
        {
            IncomingCall = incomingCall;
        }

        public IncomingCallReq IncomingCall
        {
            get;
            private set;
        }
    }
}
