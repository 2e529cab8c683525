/*
 * Connects to a room device over PPCIP, authenticates with a password, and starts or stops playing
 * content. Every state property, including the current error, is settable. Events report
 * connection status, device info, authentication, playback status, connect errors and timeouts.
 */
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.XMLAPI.schema;
using System;

namespace RealPresenceDesktop.Model.SmartPairing.PPCIP
{
    internal interface IPPCIPManager
    {
        event EventHandler RoomDeviceConnectTimeout;

        event EventHandler<RoomDeviceConnectErrorEventArgs> RoomDeviceConnectErrored;

        event EventHandler<RoomDeviceConnectionStatusChangedEventArgs> RoomDeviceConnectionStatusChanged;

        event EventHandler<RoomDeviceInfoChangedEventArgs> RoomDeviceInfoChanged;

        event EventHandler<RoomDeviceConnectionAuthenticationEventArgs> RoomDeviceConnectionAuthenticationChanged;

        event EventHandler<PlayContentStatusChangedEventArgs> PlayContentStatusChanged;

        ConnectItem CurrentConnectItem { get; set; }

        RoomDeviceConnectionStatus CurrentConnectionStatus { get; set; }

        PlayContentStatus CurrentPlayContentStatus { get; set; }

        PPCIPError CurrentPPCIPError { get; set; }

        void Connect(string username, string password, string ip);

        void Authenticate(string password);

        void Disconnect();

        /// <summary>
        /// Takes the content's window handle as a string, together with a ContentType of monitor or
        /// application.
        /// </summary>
        void StartPlayingContent(string contentHwnd, ContentType contentType);

        void StopPlayingContent();
    }
}
