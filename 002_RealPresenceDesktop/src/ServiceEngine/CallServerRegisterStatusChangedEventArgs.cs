using System;
using RealPresenceDesktop.XMLAPI.request;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries a registration state change of the gatekeeper or SIP server.
    /// </summary>
    public class CallServerRegisterStatusChangedEventArgs : EventArgs
    {
        public CallServerRegisterStatusChangedEventArgs(RegStateChangedReq registerStatus)
        {
            RegisterStatus = registerStatus;
        }

        public RegStateChangedReq RegisterStatus
        {
            get;
            private set;
        }
    }
}
