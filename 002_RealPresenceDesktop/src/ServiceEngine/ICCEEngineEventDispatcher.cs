/*
 * Publishes CCE responses and pair-status changes as two events with typed arguments.
 */
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.Model.ErrorManager;
using System;

namespace RealPresenceDesktop.ServiceEngine
{
    public interface ICCEEngineEventDispatcher
    {
        event EventHandler<CCEResponseReceivedEventArgs> CCEResponseReceived;

        event EventHandler<CCEPairStatusChangedEventArgs> CCEPairStatusChanged;
    }
}
