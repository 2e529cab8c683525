/*
 * Publishes bandwidth limitation changes through a single event with typed arguments.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine
{
    public interface IBandwidthLimitationEventDispatcher
    {
        event EventHandler<BandwidthLimitationEventArgs> LimitationInfoInfoChanged;
    }
}
