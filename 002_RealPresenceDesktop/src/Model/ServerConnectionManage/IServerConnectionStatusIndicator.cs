/*
 * Reports a server connection's status, its address and an error message, and raises a plain event
 * on status changes.
 */
using RealPresenceDesktop.Model.ErrorManager;
using System;

namespace RealPresenceDesktop.Model.ServerConnectionManage
{
    /// <summary>
    /// Disconnected comes first and so is 0, which means a default value reads as disconnected.
    /// </summary>
    public enum ServerConnectionStatus
    {
        Disconnected,

        Connecting,
        
        Connected
    }

    public interface IServerConnectionStatusIndicator
    {
        event EventHandler ConnectionStatusChanged;

        ServerConnectionStatus Status { get; }

        string ServerAddress { get; }

        ErrorMessage ErrorMessage { get; }
    }
}
