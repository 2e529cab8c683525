/*
 * Event data carrying one provisioning result, fixed when constructed.
 */
using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine
{
    public class ProvisionResultEventArgs : EventArgs
    {
        public ProvisionResultEventArgs(ProvisionSetting result)
        {
            Result = result;
        }

        /// <summary>
        /// Only the constructor assigns it; null is kept unchecked.
        /// </summary>
        public ProvisionSetting Result { get; private set; }
    }
}
