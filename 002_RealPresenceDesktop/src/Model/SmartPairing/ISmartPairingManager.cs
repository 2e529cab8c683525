/*
 * Defines the states used when pairing with a room device, covering pairing mode, connection,
 * call, authentication, content request and content playback. It also declares the manager
 * interface that exposes the room-control, PPCIP and history managers together with its own
 * connection, call and playback status. Events report connection progress, timeouts,
 * authentication, device info, call status and content playback, and start and stop methods drive
 * device discovery.
 */
using RealPresenceDesktop.Model.SmartPairing.PPCIP;
using RealPresenceDesktop.Model.SmartPairing.RoomControlManager;
using RealPresenceDesktop.ServiceEngine;
using System;
using System.Collections.Generic;

namespace RealPresenceDesktop.Model.SmartPairing
{
    /// <summary>
    /// 智能配对模式
    /// </summary>
    public enum SmartPairingMode
    {
        /// <summary>
        /// None is 0, so a default or unset mode means no pairing mode is active.
        /// </summary>
        None = 0,

        RoomControl,

        PPCIP
    }

    /// <summary>
    /// 智能配对房间设备信息类型（状态）
    /// </summary>
    public enum RoomDeviceInfoType
    {
        /// <summary>
        /// 静音状态
        /// </summary>
        Mute,

        /// <summary>
        /// 音量
        /// </summary>
        Volume,

        /// <summary>
        /// 设备名称
        /// </summary>
        DeviceName,

        /// <summary>
        /// 设备的自动应答状态
        /// </summary>
        AutoAnswer
    }

    /// <summary>
    /// 智能配对房间设备连接状态
    /// </summary>
    public enum RoomDeviceConnectionStatus
    {
        /// <summary>
        /// Disconnected is explicitly 0, which is also what a default value of this enum holds.
        /// </summary>
        Disconnected = 0,

        Connecting,

        Connected,

        Disconnecting
    }

    /// <summary>
    /// 智能配对房间设备呼叫状态
    /// </summary>
    public enum RoomDeviceCallStatus
    {
        /// <summary>
        /// Disconnected is first and so implicitly 0, the default value of this enum.
        /// </summary>
        Disconnected,

        /// <summary>
        /// 电话机对方来电时，电话机响铃中
        /// </summary>
        Ringing,

        /// <summary>
        /// 对方来电
        /// </summary>
        Incoming,

        Connecting,

        Connected,

        Disconnecting
    }

    /// <summary>
    /// 智能配对房间设备认证状态
    /// </summary>
    public enum RoomDeviceAuthenticationStatus
    {
        /// <summary>
        /// Success is implicitly 0, so a field left uninitialised reads as Success rather than
        /// Needed.
        /// </summary>
        Success,

        Needed,

        Failure
    }

    /// <summary>
    ///  根据Play Service request判断是否需要向电话控制机发送认证信息，因为当player发送的request是stop的时候，
    ///  发现如果电话控制机没有认证，则会发送报文要求认证，但是由于本身处于stop的状态，因此不应该阻止stop的状态
    /// </summary>
    public enum RoomDeviceContentRequestType
    {
        Connect,

        Play,

        StopPlay,

        Disconnect
    }

    /// <summary>
    /// Start is 0, and the implicit values that follow make Playing 1, Stopped 2 and ContentCovered
    /// 3.
    /// </summary>
    internal enum PlayContentStatus
    {
        Start = 0,

        Playing,

        Stopped,

        ContentCovered
    }

    internal interface ISmartPairingManager
    {
        event EventHandler RoomDeviceConnectTimeout;

        event EventHandler PPCIPInRoomControlConnectTimeout;

        event EventHandler RoomDeviceConnecting;

        event EventHandler RoomDeviceConnected;

        event EventHandler RoomDeviceDisconnected;

        event EventHandler PPCIPConnectingInRoomControl;

        event EventHandler PPCIPConnectedInRoomControl;

        event EventHandler PPCIPDisconnectedInRoomControl;

        event EventHandler<RoomDeviceArrayUpdateEventArgs> RoomDeviceArrayUpdated;

        event EventHandler<RoomDeviceConnectionAuthenticationEventArgs> RoomDeviceConnectionAuthenticationChanged;

        event EventHandler<RoomDeviceInfoChangedEventArgs> RoomDeviceInfoChanged;

        event EventHandler<RoomDeviceCallStatusChangedEventArgs> RoomDeviceCallStatusChanged;

        event EventHandler<RoomDeviceConnectionStatusChangedEventArgs> RoomDeviceConnectionStatusChanged;

        event EventHandler<PlayContentStatusChangedEventArgs> PlayContentStatusChanged;

        IRoomControlManager RoomControl { get; }

        IPPCIPManager PPCIP { get; }

        ISmartPairingHistoryManager HistoryManager { get; }

        bool IsDiscoveringDevices { get; }

        /// <summary>
        /// The mode and the connect item are the only settable members here; the call, connection
        /// and playback states are read-only to callers.
        /// </summary>
        SmartPairingMode CurrentSmartPairingMode { get; set; }

        ConnectItem CurrentConnectItem { get; set; }

        RoomDeviceCallStatus CallStatus { get; }

        RoomDeviceConnectionStatus ConnectionStatus { get; }

        RoomDeviceConnectionStatus LastConnectionStatus { get; }

        PlayContentStatus PlayContentStatus { get; }

        List<SmartPairingItem> SmartPairings { get; }

        bool IsAutoAnswerEnabled { get; }

        void StartDiscoveringDevices();

        void StopDiscoveringDevices();

        /// <summary>
        /// It has the same signature as the Connect methods of IRoomControlManager and
        /// IPPCIPManager.
        /// </summary>
        void Connect(string username, string password, string ip);

        /// <summary>
        /// Unlike the Authenticate methods of IRoomControlManager and IPPCIPManager, which take
        /// only a password, this one also takes a SmartPairingMode.
        /// </summary>
        void Authenticate(string password, SmartPairingMode mode);

        void Disconnect();
    }
}
