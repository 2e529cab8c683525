/*
 * Relays commands between the app and a room device and turns the device's replies into status
 * changes and events. Outgoing commands all pass through sendDeviceCommand to the engine that
 * ServiceEngineFactory supplies. Replies arrive as RoomDeviceCommandReceived events from the
 * factory's dispatcher; dispatcher_RoomDeviceCommandReceived maps their type and value strings
 * onto the call and connection status properties or onto typed events. Both status setters raise
 * their change event only when the value actually changes, and a move to Disconnected connection
 * also forces the call status to Disconnected. A 20-second pairing timer runs from Connect or
 * Authenticate until a connect or disconnect reply arrives; if it fires first, the manager raises
 * RoomDeviceConnectTimeout and disconnects.
 */
using System;
using Microsoft.Win32;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Model.SmartPairing.RoomControl;
using RealPresenceDesktop.Model.SmartPairing.PPCIP;
using System.Windows.Threading;

namespace RealPresenceDesktop
{
    namespace Model
    {
        namespace SmartPairing
        {
            namespace RoomControlManager
            {
                /// <summary>
                /// Created only through SharedInstance because the constructor is private, so every
                /// caller shares one engine, one timer and one registration on the dispatcher.
                /// </summary>
                class RoomControlManager : IRoomControlManager
                {
                    /// <summary>
                    /// Lazily filled by SharedInstance on its first call and never replaced
                    /// afterwards.
                    /// </summary>
                    private static RoomControlManager _sharedInstance;
                    // engine
                    private IRoomControlEngine _engine;
                    // property fields
                    private RoomDeviceCallStatus _currentCallStatus = RoomDeviceCallStatus.Disconnected;
                    /// <summary>
                    /// Starts Disconnected, and the setter of CurrentConnectionStatus pulls
                    /// _currentCallStatus back to Disconnected whenever this returns to
                    /// Disconnected.
                    /// </summary>
                    private RoomDeviceConnectionStatus _currentConnectionStatus = RoomDeviceConnectionStatus.Disconnected;
                    /// <summary>
                    /// Holds the remote party from sendCallCommand; parseCallString empties it for
                    /// every call state except Ringing.
                    /// </summary>
                    private String _outgoingCallAddress = "";
                    private String _incomingCallAddress = "";
                    /// <summary>
                    /// Stays null until PlayContent creates it; startPlayingContent and
                    /// stopPlayingContent read it without a null check, so PlayContent must run
                    /// before them.
                    /// </summary>
                    private ContentItem _currentContentItem = null;
                    /// <summary>
                    /// Starts null and nothing in this class creates it, so a caller must assign
                    /// CurrentConnectItem before Connect, Authenticate or Disconnect, or the
                    /// pairing timer's tick, dereference it.
                    /// </summary>
                    private ConnectItem _currentConnectItem = null;
                    /// <summary>
                    /// Set to true by an outgoingCall message and to false by an incomingCall
                    /// message, before that message's call string is parsed.
                    /// </summary>
                    private bool _isOutgoingCall = false;
                    // timer
                    private DispatcherTimer pairTimeoutTimer;

                    // event fields
                    public event EventHandler<RoomDeviceConnectErrorEventArgs> RoomDeviceConnectErrored;
                    /// <summary>
                    /// Raised with null event args when the pairing timer fires before any connect
                    /// or disconnect reply arrives.
                    /// </summary>
                    public event EventHandler RoomDeviceConnectTimeout;
                    public event EventHandler<RoomDeviceConnectionStatusChangedEventArgs> RoomDeviceConnectionStatusChanged;
                    public event EventHandler<RoomDeviceCallStatusChangedEventArgs> RoomDeviceCallStatusChanged;
                    public event EventHandler<RoomDeviceInfoChangedEventArgs> RoomDeviceInfoChanged;
                    public event EventHandler<RoomDeviceConnectionAuthenticationEventArgs> RoomDeviceConnectionAuthenticationChanged;
                    public event EventHandler<RoomDeviceContentRequestChangedEventArgs> RoomDeviceContentRequestChanged;

                    /// <summary>
                    /// Lazy creation without a lock, so the first call is expected to come from a
                    /// single thread.
                    /// </summary>
                    public static RoomControlManager SharedInstance()
                    {
                        if (_sharedInstance == null)
                        {
                            _sharedInstance = new RoomControlManager();
                        }
                        return _sharedInstance;
                    }



                    /// <summary>
                    /// Fetches the engine, prepares the pairing timer without starting it, and
                    /// subscribes to device replies. The DispatcherTimer ticks on the dispatcher of
                    /// the thread that creates it.
                    /// </summary>
                    private RoomControlManager()
                    {
                        _engine = ServiceEngineFactory.Instance().GetRoomControlEngine();

                        // timer initialization
                        pairTimeoutTimer = new DispatcherTimer();
                        // 20000 ms, so a pairing attempt is given 20 seconds.
                        pairTimeoutTimer.Interval = TimeSpan.FromMilliseconds(20000);
                        pairTimeoutTimer.Tick += new EventHandler(pairTimeoutTimer_Tick);

                        // event invoker
                        registerEvents();
                    }

                    /// <summary>
                    /// Detaching a handler that was never attached has no effect, so this is
                    /// harmless on the first call.
                    /// </summary>
                    private void unregisterEvents()
                    {
                        IRoomControlEventDispatcher dispatcher = ServiceEngineFactory.Instance().GetRoomControlEventDispatcher();
                        dispatcher.RoomDeviceCommandReceived -= dispatcher_RoomDeviceCommandReceived;
                    }

                    /// <summary>
                    /// Detaches first so that repeated calls leave exactly one subscription and
                    /// each reply is handled once.
                    /// </summary>
                    private void registerEvents()
                    {
                        unregisterEvents();

                        // events raised by the Room Control Engine
                        IRoomControlEventDispatcher dispatcher = ServiceEngineFactory.Instance().GetRoomControlEventDispatcher();
                        dispatcher.RoomDeviceCommandReceived += new EventHandler<RoomDeviceCommandReceivedEventArgs>(dispatcher_RoomDeviceCommandReceived);
                    }

                    /// <summary>
                    /// A timeout raises the event first, so subscribers see it before the
                    /// disconnect command changes the connection status to Disconnecting.
                    /// </summary>
                    private void pairTimeoutTimer_Tick(object sender, EventArgs e)
                    {
                        if (RoomDeviceConnectTimeout != null)
                        {
                            RoomDeviceConnectTimeout(this, null);
                        }
                        Disconnect();
                        // Disconnect has already stopped the timer, so this second Stop makes no
                        // further change.
                        pairTimeoutTimer.Stop();
                    }

                    /// <summary>
                    /// Maps a call-state string by substring match, first match wins, and leaves
                    /// the status unchanged when nothing matches. The order matters:
                    /// "disconnecting" contains "connecting" and "disconnected" contains
                    /// "connected", so the disconnect forms must be tested first. For example,
                    /// "disconnecting" is matched by the third test and becomes Disconnecting;
                    /// checked the other way round it would become Connecting.
                    /// </summary>
                    private void parseCallString(String callString)
                    {
                        // Note the mapping as written: "opened" sets Ringing and "ringing" sets
                        // Incoming.
                        if (callString.Contains("opened"))
                        {
                            CurrentCallStatus = RoomDeviceCallStatus.Ringing;
                        }
                        else if (callString.Contains("ringing"))
                        {
                            CurrentCallStatus = RoomDeviceCallStatus.Incoming;
                        }
                        else if (callString.Contains("disconnecting"))
                        {
                            CurrentCallStatus = RoomDeviceCallStatus.Disconnecting;
                        }
                        else if (callString.Contains("connecting"))
                        {
                            CurrentCallStatus = RoomDeviceCallStatus.Connecting;
                        }
                        else if (callString.Contains("disconnected"))
                        {
                            CurrentCallStatus = RoomDeviceCallStatus.Disconnected;
                        }
                        else if (callString.Contains("connected"))
                        {
                            CurrentCallStatus = RoomDeviceCallStatus.Connected;
                        }
                        // Runs even when no keyword matched, so the outgoing address survives only
                        // while the call status is Ringing, whether newly set or unchanged.
                        if (CurrentCallStatus != RoomDeviceCallStatus.Ringing) { OutgoingCallAddress = ""; }
                    }

                    /// <summary>
                    /// Dispatches on the reply's type string. Device information (mute, volume,
                    /// deviceName, autoanswer) becomes RoomDeviceInfoChanged. Password results
                    /// become RoomDeviceConnectionAuthenticationChanged. Call messages update
                    /// CurrentCallStatus, and connect and disconnect replies update
                    /// CurrentConnectionStatus. Types not listed here are ignored.
                    /// </summary>
                    private void dispatcher_RoomDeviceCommandReceived(object sender, RoomDeviceCommandReceivedEventArgs e)
                    {
                        if (e.m_type == "mute")
                        {
                            RoomDeviceInfoChangedEventArgs args = new RoomDeviceInfoChangedEventArgs();
                            args.SmartPairingMode = SmartPairingMode.RoomControl;
                            args.Type = RoomDeviceInfoType.Mute;
                            // Only the exact string "on" means muted; any other value, including
                            // null, is reported as unmuted.
                            if (e.m_value == "on")
                            {
                                args.BoolValue = true;
                            }
                            else
                            {
                                args.BoolValue = false;
                            }
                            if (RoomDeviceInfoChanged != null)
                            {
                                RoomDeviceInfoChanged(this, args);
                            }
                        }
                        else if (e.m_type == "volume")
                        {
                            RoomDeviceInfoChangedEventArgs args = new RoomDeviceInfoChangedEventArgs();
                            args.SmartPairingMode = SmartPairingMode.RoomControl;
                            args.Type = RoomDeviceInfoType.Volume;
                            // Convert.ToInt32 returns 0 for a null string and throws for text that
                            // isn't an integer, for example "35" becomes 35.
                            int vol = Convert.ToInt32(e.m_value);
                            args.IntValue = vol;
                            if (RoomDeviceInfoChanged != null)
                            {
                                RoomDeviceInfoChanged(this, args);
                            }
                        }
                        else if (e.m_type == "deviceName")
                        {
                            RoomDeviceInfoChangedEventArgs args = new RoomDeviceInfoChangedEventArgs();
                            args.SmartPairingMode = SmartPairingMode.RoomControl;
                            args.Type = RoomDeviceInfoType.DeviceName;
                            args.StringValue = e.m_value;
                            if (RoomDeviceInfoChanged != null)
                            {
                                RoomDeviceInfoChanged(this, args);
                            }
                        }
                        else if (e.m_type == "autoanswer")
                        {
                            RoomDeviceInfoChangedEventArgs args = new RoomDeviceInfoChangedEventArgs();
                            args.SmartPairingMode = SmartPairingMode.RoomControl;
                            args.Type = RoomDeviceInfoType.AutoAnswer;
                            // Only the exact string "yes" turns auto-answer on; every other value
                            // reports it as off.
                            if (e.m_value == "yes")
                            {
                                args.BoolValue = true;
                            }
                            else
                            {
                                args.BoolValue = false;
                            }
                            if (RoomDeviceInfoChanged != null)
                            {
                                RoomDeviceInfoChanged(this, args);
                            }
                        }
                        else if (e.m_type == "password")
                        {
                            RoomDeviceConnectionAuthenticationEventArgs args = new RoomDeviceConnectionAuthenticationEventArgs();
                            args.SmartPairingMode = SmartPairingMode.RoomControl;
                            // Any value other than "need", "failed" or "success" is reported as
                            // Failure, the same as "failed".
                            if (e.m_value == "need")
                            {
                                args.AuthenticationStatus = RoomDeviceAuthenticationStatus.Needed;
                            }
                            else if (e.m_value == "failed")
                            {
                                args.AuthenticationStatus = RoomDeviceAuthenticationStatus.Failure;
                            }
                            else if (e.m_value == "success")
                            {
                                args.AuthenticationStatus = RoomDeviceAuthenticationStatus.Success;
                            }
                            else
                            {
                                args.AuthenticationStatus = RoomDeviceAuthenticationStatus.Failure;
                            }
                            // The connection status is reset to Disconnected only when a handler
                            // is subscribed, and before that handler runs. The setter also drops
                            // the call status to Disconnected and raises both status events ahead
                            // of the authentication event.
                            if (RoomDeviceConnectionAuthenticationChanged != null)
                            {
                                CurrentConnectionStatus = RoomDeviceConnectionStatus.Disconnected;
                                RoomDeviceConnectionAuthenticationChanged(this, args);
                            }
                        }
                        else if (e.m_type == "callinfo" || e.m_type == "outgoingCall" || e.m_type == "incomingCall")
                        {
                            if (e.m_type == "callinfo")
                            {
                                // A callinfo reply other than "yes" ends the call unless a call is
                                // already being set up or is up. For example, status Disconnecting
                                // with value "no" becomes Disconnected, while status Ringing with
                                // value "no" falls through.
                                if (e.m_value != "yes" && 
                                    CurrentCallStatus != RoomDeviceCallStatus.Incoming &&
                                    CurrentCallStatus != RoomDeviceCallStatus.Ringing &&
                                    CurrentCallStatus != RoomDeviceCallStatus.Connecting &&
                                    CurrentCallStatus != RoomDeviceCallStatus.Connected)
                                {
                                    CurrentCallStatus = RoomDeviceCallStatus.Disconnected;
                                    return;
                                }
                                // Promotes to Connected from any state except the transitional
                                // ones. For example, Disconnected with value "yes" becomes
                                // Connected, and Ringing stays Ringing whatever the value.
                                // Connected is left as is, and the setter raises no event for an
                                // unchanged value.
                                if (CurrentCallStatus != RoomDeviceCallStatus.Connecting &&
                                    CurrentCallStatus != RoomDeviceCallStatus.Ringing && 
                                    CurrentCallStatus != RoomDeviceCallStatus.Incoming &&
                                    CurrentCallStatus != RoomDeviceCallStatus.Disconnecting)
                                {
                                    CurrentCallStatus = RoomDeviceCallStatus.Connected;
                                }
                            }
                            else if (e.m_type == "outgoingCall")
                            {
                                // The direction flag is set before parsing, so call-status
                                // handlers can already read it.
                                IsOutgoingCall = true;
                                parseCallString(e.m_value);
                            }
                            else if (e.m_type == "incomingCall")
                            {
                                IsOutgoingCall = false;
                                parseCallString(e.m_value);
                            }
                        }
                        else if (e.m_type == "connect" || e.m_type == "disconnect")
                        {
                            // Any connect or disconnect reply ends the pairing wait, so the
                            // 20-second timeout can no longer fire for this attempt.
                            pairTimeoutTimer.Stop();

                            // Defaults to Disconnected, so a failed connect reply and a disconnect
                            // reply both leave the connection Disconnected.
                            RoomDeviceConnectionStatus connectStatus = RoomDeviceConnectionStatus.Disconnected;
                            if (e.m_type == "connect")
                            {
                                if (e.m_value == "success")
                                {
                                    connectStatus = RoomDeviceConnectionStatus.Connected;
                                }
                                else
                                {
                                    // The error args are built only when a handler is subscribed.
                                    // The connection status is still set to Disconnected below
                                    // either way.
                                    if (RoomDeviceConnectErrored != null)
                                    {
                                        RoomDeviceConnectErrorEventArgs error = null;
                                        // Only this exact value selects notSupported; any other
                                        // failure text is reported as RC_REGISTER_ERROR.
                                        if (e.m_value == "not support oculus")
                                        {
                                            error = new RoomDeviceConnectErrorEventArgs(XMLAPI.schema.PPCIPError.notSupported);
                                        }
                                        else
                                            error = new RoomDeviceConnectErrorEventArgs(XMLAPI.schema.PPCIPError.RC_REGISTER_ERROR);
                                        RoomDeviceConnectErrored(this, error);
                                    }
                                }
                            }
                            else if (e.m_type == "disconnect")
                            {
                                connectStatus = RoomDeviceConnectionStatus.Disconnected;
                            }
                            CurrentConnectionStatus = connectStatus;
                        }
                    }

                    /// <summary>
                    /// Stores the credentials on CurrentConnectItem, sends the connect command with
                    /// the IP, which moves the status to Connecting, and then starts the 20-second
                    /// pairing timer. The username and password are only stored here and are not
                    /// sent with this command.
                    /// </summary>
                    public void Connect(String username, String password, String ip)
                    {
                        CurrentConnectItem.Username = username;
                        CurrentConnectItem.RoomControlPassword = password;
                        CurrentConnectItem.IP = ip;
                        // sending connect command
                        sendConnectCommand(CurrentConnectItem.IP);
                        pairTimeoutTimer.Start();
                    }

                    /// <summary>
                    /// Sends the password, which sets the status to Connecting again. Stop followed
                    /// by Start restarts the timer, so the device gets a full 20 seconds from this
                    /// call.
                    /// </summary>
                    public void Authenticate(String password)
                    {
                        CurrentConnectItem.RoomControlPassword = password;
                        sendPasswordCommand(CurrentConnectItem.RoomControlPassword);
                        pairTimeoutTimer.Stop();
                        pairTimeoutTimer.Start();
                    }

                    /// <summary>
                    /// Clears the stored credentials, then sends the disconnect command, which sets
                    /// the status to Disconnecting. The status reaches Disconnected only once a
                    /// later device reply sets it.
                    /// </summary>
                    public void Disconnect()
                    {
                        CurrentConnectItem.Clear();
                        sendDisconnectCommand();
                        pairTimeoutTimer.Stop();
                    }

                    /// <summary>
                    /// Discovery is handled entirely by the engine; this class adds no state of its
                    /// own for it.
                    /// </summary>
                    public void StartDiscoveringDevices()
                    {
                        _engine.StartRoomDeviceDiscover();
                    }

                    public void StopDiscoveringDevices()
                    {
                        _engine.StopRoomDeviceDiscover();
                    }

                    /// <summary>
                    /// Remembers the content window handle and type for startPlayingContent and
                    /// stopPlayingContent, then announces a Connect request. Subscribers get a
                    /// separate ContentItem copy, so changes they make don't reach the remembered
                    /// item.
                    /// </summary>
                    public void PlayContent(String contentHwnd, ContentType contentType)
                    {
                        if (_currentContentItem == null)
                        {
                            _currentContentItem = new ContentItem();
                        }
                        _currentContentItem.ContentHwnd = contentHwnd;
                        _currentContentItem.ContentType = contentType;

                        ContentItem data = new ContentItem();
                        data.ContentHwnd = contentHwnd;
                        data.ContentType = contentType;

                        RoomDeviceContentRequestChangedEventArgs args = new RoomDeviceContentRequestChangedEventArgs();
                        args.RequestType = RoomDeviceContentRequestType.Connect;
                        args.SmartPairingMode = SmartPairingMode.RoomControl;
                        args.ContentItem = data;
                        if (RoomDeviceContentRequestChanged != null)
                        {
                            RoomDeviceContentRequestChanged(this, args);
                        }
                    }

                    /// <summary>
                    /// Announces a Play request for the content that PlayContent remembered, again
                    /// passing a copy.
                    /// </summary>
                    private void startPlayingContent()
                    {
                        ContentItem data = new ContentItem();
                        data.ContentHwnd = _currentContentItem.ContentHwnd;
                        data.ContentType = _currentContentItem.ContentType;

                        RoomDeviceContentRequestChangedEventArgs args = new RoomDeviceContentRequestChangedEventArgs();
                        args.RequestType = RoomDeviceContentRequestType.Play;
                        args.SmartPairingMode = SmartPairingMode.RoomControl;
                        args.ContentItem = data;
                        if (RoomDeviceContentRequestChanged != null)
                        {
                            RoomDeviceContentRequestChanged(this, args);
                        }
                    }

                    /// <summary>
                    /// Raises StopPlay and then Disconnect for the remembered content, reusing one
                    /// args object whose RequestType is changed in between. It then clears the
                    /// remembered item, so a later start needs PlayContent first.
                    /// </summary>
                    private void stopPlayingContent()
                    {
                        ContentItem data = new ContentItem();
                        data.ContentHwnd = _currentContentItem.ContentHwnd;
                        data.ContentType = _currentContentItem.ContentType;

                        RoomDeviceContentRequestChangedEventArgs args = new RoomDeviceContentRequestChangedEventArgs();
                        args.RequestType = RoomDeviceContentRequestType.StopPlay;
                        args.SmartPairingMode = SmartPairingMode.RoomControl;
                        args.ContentItem = data;
                        if (RoomDeviceContentRequestChanged != null)
                        {
                            RoomDeviceContentRequestChanged(this, args);
                        }

                        // The args object passed to StopPlay handlers is reused here, so a handler
                        // that keeps a reference to it will see the request type change to
                        // Disconnect.
                        args.RequestType = RoomDeviceContentRequestType.Disconnect;
                        if (RoomDeviceContentRequestChanged != null)
                        {
                            RoomDeviceContentRequestChanged(this, args);
                        }

                        _currentContentItem.Clear();
                    }

                    #region properties
                    /// <summary>
                    /// Raises RoomDeviceCallStatusChanged only when the value actually changes. For
                    /// example, setting Connected twice in a row produces one event.
                    /// </summary>
                    public RoomDeviceCallStatus CurrentCallStatus
                    {
                        get
                        {
                            return _currentCallStatus;
                        }
                        set
                        {
                            if (_currentCallStatus != value)
                            {
                                _currentCallStatus = value;
                                if (RoomDeviceCallStatusChanged != null)
                                {
                                    RoomDeviceCallStatusChangedEventArgs args = new RoomDeviceCallStatusChangedEventArgs();
                                    args.Status = value;
                                    RoomDeviceCallStatusChanged(this, args);
                                }
                            }
                        }
                    }

                    /// <summary>
                    /// Stores the new value before cascading, so handlers already see it. On a
                    /// change to Disconnected, the call status is forced to Disconnected first,
                    /// which means the call-status event fires before the connection-status event.
                    /// </summary>
                    public RoomDeviceConnectionStatus CurrentConnectionStatus
                    {
                        get
                        {
                            return _currentConnectionStatus;
                        }
                        set
                        {
                            if (_currentConnectionStatus != value)
                            {
                                _currentConnectionStatus = value;

                                if (_currentConnectionStatus == RoomDeviceConnectionStatus.Disconnected)
                                {
                                    CurrentCallStatus = RoomDeviceCallStatus.Disconnected;
                                }

                                if (RoomDeviceConnectionStatusChanged != null)
                                {
                                    RoomDeviceConnectionStatusChangedEventArgs args = new RoomDeviceConnectionStatusChangedEventArgs();
                                    args.Status = value;
                                    args.SmartPairingMode = SmartPairingMode.RoomControl;
                                    RoomDeviceConnectionStatusChanged(this, args);
                                }
                            }
                        }
                    }

                    /// <summary>
                    /// The equality check before assignment has no other effect, since no event is
                    /// raised here.
                    /// </summary>
                    public String OutgoingCallAddress
                    {
                        get
                        {
                            return _outgoingCallAddress;
                        }
                        set
                        {
                            if (_outgoingCallAddress != value)
                            {
                                _outgoingCallAddress = value;
                            }
                        }
                    }

                    public String IncomingCallAddress
                    {
                        get
                        {
                            return _incomingCallAddress;
                        }
                        set
                        {
                            if (_incomingCallAddress != value)
                            {
                                _incomingCallAddress = value;
                            }
                        }
                    }

                    /// <summary>
                    /// Assigning null here makes startPlayingContent and stopPlayingContent fail
                    /// until PlayContent creates a new item.
                    /// </summary>
                    public ContentItem CurrentContentItem
                    {
                        get
                        {
                            return _currentContentItem;
                        }
                        set
                        {
                            if (_currentContentItem != value)
                            {
                                _currentContentItem = value;
                            }
                        }
                    }

                    /// <summary>
                    /// Must hold an item before Connect, Authenticate or Disconnect runs, because
                    /// those methods write to or clear it directly.
                    /// </summary>
                    public ConnectItem CurrentConnectItem
                    {
                        get
                        {
                            return _currentConnectItem;
                        }
                        set
                        {
                            if (_currentConnectItem != value)
                            {
                                _currentConnectItem = value;
                            }
                        }
                    }

                    public bool IsOutgoingCall
                    {
                        get
                        {
                            return _isOutgoingCall;
                        }
                        set
                        {
                            if (_isOutgoingCall != value)
                            {
                                _isOutgoingCall = value;
                            }
                        }
                    }

                    #endregion
                    #region command
                    /**
                     * the basic command sending method.
                     * a room control command should be designated a command type and a command value.
                     */
                    private void sendDeviceCommand(String type, String value)
                    {
                        // Every command goes out as a type string and a value string; the reply,
                        // if any, comes back later through dispatcher_RoomDeviceCommandReceived.
                        _engine.SendRoomDeviceCommand(type, value);
                    }

                    //-------connect------
                    private void sendConnectCommand(String ip)
                    {
                        // Sends with the connect type from RoomControlConstants, and the status
                        // moves to Connecting locally without waiting for a reply.
                        sendDeviceCommand(RoomControlConstants.ROOM_COMMAND_CONNECT_AUTO, ip);
                        CurrentConnectionStatus = RoomDeviceConnectionStatus.Connecting;


                    }

                    /// <summary>
                    /// Public, so it can be called without Authenticate, in which case the pairing
                    /// timer is not restarted.
                    /// </summary>
                    public void sendPasswordCommand(String password)
                    {
                        sendDeviceCommand(RoomControlConstants.ROOM_COMMAND_PASSWORD, password);
                        CurrentConnectionStatus = RoomDeviceConnectionStatus.Connecting;

                    }
                    //-------connect------

                    // generic command for termination of connection
                    public void sendDisconnectCommand()
                    {
                        // Public as well; called directly, it leaves CurrentConnectItem and the
                        // pairing timer untouched, unlike Disconnect.
                        sendDeviceCommand(RoomControlConstants.ROOM_COMMAND_DISCONNECT, RoomControlConstants.ROOM_STRING_NULL);
                        CurrentConnectionStatus = RoomDeviceConnectionStatus.Disconnecting;
                    }

                    //-------mute---------
                    public void SendMuteCommand()
                    {
                        sendDeviceCommand(RoomControlConstants.ROOM_COMMAND_MUTE, RoomControlConstants.ROOM_PARAM_ON);

                    }

                    public void SendUnmuteCommand()
                    {
                        // Uses the same mute command type as SendMuteCommand and differs only in
                        // the off parameter.
                        sendDeviceCommand(RoomControlConstants.ROOM_COMMAND_MUTE, RoomControlConstants.ROOM_PARAM_OFF);

                    }
                    //-------mute---------
                    //-------volume---------
                    public void SendSetVolumeCommand(int volume)
                    {
                        // Sent as decimal text, for example 35 becomes "35"; no range check is
                        // made here.
                        String param = volume.ToString();
                        sendDeviceCommand(RoomControlConstants.ROOM_COMMAND_VOLUME, param);
                    }
                    //-------volume---------
                    //-------call---------
                    public void sendCallCommand(String remoteParty)
                    {
                        // The address is stored before sending, and the status is set to
                        // Connecting locally. A later outgoingCall reply clears the address unless
                        // it parses to Ringing.
                        OutgoingCallAddress = remoteParty;
                        sendDeviceCommand(RoomControlConstants.ROOM_COMMAND_OUTGOING_CALL, OutgoingCallAddress);
                        CurrentCallStatus = RoomDeviceCallStatus.Connecting;

                    }

                    // hang up a call
                    public void sendHangupCommand()
                    {
                        // The status passes through Disconnecting to Disconnected at once, without
                        // waiting for the device, so subscribers get both change events in that
                        // order unless the status was already one of them.
                        sendDeviceCommand(RoomControlConstants.ROOM_COMMAND_HANGUP, RoomControlConstants.ROOM_STRING_NULL);
                        CurrentCallStatus = RoomDeviceCallStatus.Disconnecting;
                        
                        CurrentCallStatus = RoomDeviceCallStatus.Disconnected;
                    }

                    public void sendAnswerIncomingCallCommand()
                    {
                        // Moves to Connecting locally; a later incomingCall or callinfo reply
                        // decides whether the call reaches Connected.
                        sendDeviceCommand(RoomControlConstants.ROOM_COMMAND_INCOMING_CALL, RoomControlConstants.ROOM_PARAM_ANSWER);
                        CurrentCallStatus = RoomDeviceCallStatus.Connecting;

                    }

                    public void sendRejectIncomingCallCommand()
                    {
                        // Like hang-up, the status steps through Disconnecting to Disconnected
                        // immediately, and each step that changes the value raises an event.
                        sendDeviceCommand(RoomControlConstants.ROOM_COMMAND_INCOMING_CALL, RoomControlConstants.ROOM_PARAM_REJECT);
                        CurrentCallStatus = RoomDeviceCallStatus.Disconnecting;

                        CurrentCallStatus = RoomDeviceCallStatus.Disconnected;
                    }
                    //-------call---------
                    // send dtmf
                    public void sendDTMFCommand(String key)
                    {
                        // The key string is passed through unchanged, and no call status is
                        // changed here.
                        sendDeviceCommand(RoomControlConstants.ROOM_COMMAND_DTMF, key);
                    }
                    #endregion

                }
            }
        }
    }
}
