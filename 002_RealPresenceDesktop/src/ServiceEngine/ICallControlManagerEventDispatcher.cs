/*
 * Publishes call-control events: server registration status, engine status, NIC changes, CC2UI
 * messages, re-login requests, content status and bandwidth limits. Only
 * ServiceEngineStatusChanged is a plain EventHandler without typed arguments.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine
{
    interface ICallControlManagerEventDispatcher
    {
        event EventHandler<CallServerRegisterStatusChangedEventArgs> CallServerRegisterStatusChanged;

        event EventHandler ServiceEngineStatusChanged;

        event EventHandler<NicChangedEventArgs> NicChanged;

        event EventHandler<CC2UIEventArgs> CC2UIReceived;

        event EventHandler<ReLoginReqEventArgs> ReLoginReqReceived;

        event EventHandler<ContentStatusChangedEventArgs> ContentStatusChanged;

        event EventHandler<BandwidthLimitationEventArgs> BandwidthLimitationReceived;
    }
}
