/*
 * Drives a paired room device: connecting and authenticating, discovering devices, and sending
 * call, mute, volume, hang-up, DTMF and answer or reject commands, plus a content-play request.
 * Its call and connection state, the outgoing and incoming call addresses and the connect item are
 * all settable. Events report connection and call status, device info, authentication, content
 * requests, connect errors and timeouts.
 */
using RealPresenceDesktop.Model.SmartPairing.PPCIP;
using RealPresenceDesktop.ServiceEngine;
using System;

namespace RealPresenceDesktop.Model.SmartPairing.RoomControlManager
{
    internal interface IRoomControlManager
    {
        event EventHandler<RoomDeviceConnectErrorEventArgs> RoomDeviceConnectErrored;

        event EventHandler RoomDeviceConnectTimeout;

        event EventHandler<RoomDeviceConnectionStatusChangedEventArgs> RoomDeviceConnectionStatusChanged;

        event EventHandler<RoomDeviceCallStatusChangedEventArgs> RoomDeviceCallStatusChanged;

        event EventHandler<RoomDeviceInfoChangedEventArgs> RoomDeviceInfoChanged;

        event EventHandler<RoomDeviceConnectionAuthenticationEventArgs> RoomDeviceConnectionAuthenticationChanged;

        /// <summary>
        /// Only this interface, not IPPCIPManager, declares a content-request event.
        /// </summary>
        event EventHandler<RoomDeviceContentRequestChangedEventArgs> RoomDeviceContentRequestChanged;

        RoomDeviceCallStatus CurrentCallStatus { get; set; }

        RoomDeviceConnectionStatus CurrentConnectionStatus { get; set; }

        string OutgoingCallAddress { get; set; }

        string IncomingCallAddress { get; set; }

        ConnectItem CurrentConnectItem { get; set; }

        void Connect(string username, string password, string ip);

        void Authenticate(string password);

        void Disconnect();

        void sendCallCommand(string remoteParty);

        void SendMuteCommand();

        void SendUnmuteCommand();

        void SendSetVolumeCommand(int volume);

        void sendHangupCommand();

        void sendDTMFCommand(string key);

        void sendAnswerIncomingCallCommand();

        void sendRejectIncomingCallCommand();

        /// <summary>
        /// Takes the same string handle and ContentType as IPPCIPManager.StartPlayingContent, but
        /// this interface declares no matching stop method.
        /// </summary>
        void PlayContent(string contentHwnd, ContentType contentType);

        void StartDiscoveringDevices();

        void StopDiscoveringDevices();
    }
}
