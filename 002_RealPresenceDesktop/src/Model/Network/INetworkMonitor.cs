/*
 * Exposes the current connection info and IP address, and a status-changed event that callers may
 * fire on demand through TriggerNetworkStatusChanged.
 */
using System;

namespace RealPresenceDesktop.Model.Network
{
    public interface INetworkMonitor
    {
        NetworkInfo NetworkConnectionInfo { get; }

        string CurrentIPAddress { get; }

        void TriggerNetworkStatusChanged();

        event EventHandler NetworkStatusChanged;
    }

    public enum NetWorkType
    {
        Unknown = 0,
        Wire,
        Wireless,
        VPN,
        NAT
    }
}
