using System;

namespace RealPresenceDesktop.Model.RoomControlManager
{
    /// <summary>
    /// Contract for controlling a nearby room system: discovery, connection with password, calls,
    /// volume, mute and keypad tones.
    /// </summary>
    public interface IRoomControlManager
    {
        void StartDiscoverDevices();

        void StopDiscoverDevices();

        /// <summary>
        /// Raised with the current device list while discovery runs.
        /// </summary>
        event EventHandler<RealPresenceDesktop.ServiceEngine.RoomDeviceArrayUpdateEventArgs> RoomDeviceArrayUpdateReceived;
        event EventHandler<RoomDeviceStatusChangedEventArgs> RoomDeviceStatusChanged;
        event EventHandler<RoomDeviceCallStatusChangedEventArgs> RoomDeviceCallStatusChanged;

        // For command to connect device
        void SendConnectCommand(string ip);

        // For command to send password to connect device
        void SendPasswordCommand(string password);

        // For command to disconnect device
        void SendDisconnectCommand();

        // For command to send dtmf
        void SendDTMFCommand(string key);

        // For command to set device's volume
        void SendSetVolumeCommand(int volume);

        // For command to mute device
        void SendMuteCommand();

        // For command to unmute device
        void SendUnmuteCommand();

        // For command to dial a call
        void SendCallCommand(string remoteParty);

        // For command to hang up a call
        void SendHangupCommand();

        // For command to agree to answer incoming call
        void SendAnswerIncomingCallCommand();

        // For command to reject to answer incoming call
        void SendRejectIncomingCallCommand();

        /// <summary>
        /// True between StartDiscoverDevices and StopDiscoverDevices.
        /// </summary>
        bool IsDiscoveringDevices { get; }

        /// <summary>
        /// Settable so callers can record a call state alongside the states the room system
        /// reports.
        /// </summary>
        RoomDeviceCallStatus RoomDeviceCallStatus { get; set; }

        string OutgoingCallAddress { get; }
    }
}
