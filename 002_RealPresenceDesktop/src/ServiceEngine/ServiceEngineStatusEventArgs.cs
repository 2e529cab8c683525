using System;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries the status the service engine has just been set to.
    /// </summary>
    public class ServiceEngineStatusEventArgs : EventArgs
    {
        public ServiceEngineStatusEventArgs(ServiceEngineStatus status)
        {
            Status = status;
        }

        public ServiceEngineStatus Status
        {
            get;
            private set;
        }
    }
}
