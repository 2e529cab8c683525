/*
 * Declares what pairing views subscribe to: the underlying ISmartPairingManager plus events for
 * room-device and in-room PPCIP connection progress. Further events cover changes to the device
 * array, connection authentication, device info, call status, connection status and content
 * playback.
 */
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Model.SmartPairing;
using System;
using System.Windows;

namespace RealPresenceDesktop.ViewModel.PPCIP
{
    interface ISmartPairingUIManager
    {
        /// <summary>
        /// Indicate <see cref="ISmartPairingManager"/>
        /// </summary>
        ISmartPairingManager SmartPairingManager { get; }

        /// <summary>
        /// These eight events use plain EventHandler and carry no data, so handlers have to read
        /// any state they need elsewhere, for example from SmartPairingManager.
        /// </summary>
        event EventHandler RoomDeviceConnectTimeout;
        event EventHandler PPCIPInRoomControlConnectTimeout;
        event EventHandler RoomDeviceConnecting;
        event EventHandler RoomDeviceConnected;
        event EventHandler RoomDeviceDisconnected;
        event EventHandler PPCIPConnectingInRoomControl;
        event EventHandler PPCIPConnectedInRoomControl;
        event EventHandler PPCIPDisconnectedInRoomControl;

        /// <summary>
        /// From here on, each of the six events carries its own typed event args.
        /// </summary>
        event EventHandler<RoomDeviceArrayUpdateEventArgs> RoomDeviceArrayUpdated;
        event EventHandler<RoomDeviceConnectionAuthenticationEventArgs> RoomDeviceConnectionAuthenticationChanged;
        event EventHandler<RoomDeviceInfoChangedEventArgs> RoomDeviceInfoChanged;
        event EventHandler<RoomDeviceCallStatusChangedEventArgs> RoomDeviceCallStatusChanged;
        event EventHandler<RoomDeviceConnectionStatusChangedEventArgs> RoomDeviceConnectionStatusChanged;
        event EventHandler<PlayContentStatusChangedEventArgs> PlayContentStatusChanged;
    }
}
