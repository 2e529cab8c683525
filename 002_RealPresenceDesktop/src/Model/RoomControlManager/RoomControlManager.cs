/*
 * Bridges the application and a room device: outgoing requests become type/value string commands
 * handed to the media engine, and string notifications from the media event dispatcher become
 * typed status and call-status events. Connection state is tracked across notifications in two
 * flags, so a disconnect is only reported when a connect or a successful password was seen first,
 * and a successful password produces an extra Connect event. Call notifications do not raise
 * status events; they are parsed into RoomDeviceCallStatus, whose setter raises the call-status
 * event only on a real change. Device discovery is a flag set when detection starts and cleared
 * when a device list arrives or detection stops.
 */
using System;
using System.Linq;
using RealPresenceDesktop.ServiceEngine;

namespace RealPresenceDesktop.Model.RoomControlManager
{
    /// <summary>
    /// Subscribes to the dispatcher in its constructor, so both dependencies must be non-null when
    /// it is created.
    /// </summary>
    internal class RoomControlManager : IRoomControlManager
    {
        #region members

        private IMediaEventDispatcher _mediaEventDispatcher;

        private IMediaEngine _mediaEngine;

        /// <summary>
        /// Set by a connect success or a password success and cleared by any disconnect
        /// notification; it decides whether the next disconnect is passed on to listeners.
        /// </summary>
        private bool _isRoomControlConnected = false;

        private bool _isDiscoveringDevices;

        /// <summary>
        /// Starts as Disconnected, so a first Disconnected notification raises no call-status
        /// event.
        /// </summary>
        private RoomDeviceCallStatus _roomDeviceCallStatus = RoomDeviceCallStatus.Disconnected;

        private string _outgoingCallAddress = "";
        /// <summary>
        /// Set just before a call string is parsed so the call-status event raised during parsing
        /// reports the direction of that notification.
        /// </summary>
        private bool _isOutgoingCall = false;
        /// <summary>
        /// Recomputed on every disconnect notification from the connection flag as it stood before
        /// that notification; false suppresses the Disconnect status event.
        /// </summary>
        private bool _isNeedToSendDisconnectedEvent = true;
        #endregion members

        public event EventHandler<RoomDeviceArrayUpdateEventArgs> RoomDeviceArrayUpdateReceived;

        public event EventHandler<RoomDeviceStatusChangedEventArgs> RoomDeviceStatusChanged;

        public event EventHandler<RoomDeviceCallStatusChangedEventArgs> RoomDeviceCallStatusChanged;

        /// <summary>
        /// Registration happens here, so handlers are live as soon as the object exists.
        /// </summary>
        public RoomControlManager(IMediaEventDispatcher mediaEventDispatcher, IMediaEngine mediaEngine)
        {
            _mediaEventDispatcher = mediaEventDispatcher;
            _mediaEngine = mediaEngine;

            registerEvents();
        }

        #region IRoomControlManager implementation

        public bool IsDiscoveringDevices { get { return _isDiscoveringDevices; } }

        /// <summary>
        /// Writing a different value raises RoomDeviceCallStatusChanged synchronously, with
        /// IsOutgoingCall taken from the current field; writing the same value does nothing, so
        /// repeated identical notifications produce one event.
        /// </summary>
        public RoomDeviceCallStatus RoomDeviceCallStatus
        {
            get { return _roomDeviceCallStatus; }
            set 
            {
                if (_roomDeviceCallStatus != value)
                {
                    _roomDeviceCallStatus = value;

                    if (RoomDeviceCallStatusChanged != null)
                    {
                        RoomDeviceCallStatusChangedEventArgs e = new RoomDeviceCallStatusChangedEventArgs();
                        e.Status = _roomDeviceCallStatus;
                        e.IsOutgoingCall = _isOutgoingCall;
                        RoomDeviceCallStatusChanged(this, e);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Kept only while the call status is Ringing; parseCallString clears it for every other
        /// status.
        /// </summary>
        public string OutgoingCallAddress 
        {
            get { return _outgoingCallAddress; }
            set
            {
                if (_outgoingCallAddress != value)
                {
                    _outgoingCallAddress = value;
                }
            }
        }

        /// <summary>
        /// The flag stays true until a device array update arrives or StopDiscoverDevices runs.
        /// </summary>
        public void StartDiscoverDevices()
        {
            _isDiscoveringDevices = true;
            bool start = true;
            _mediaEngine.RoomDeviceDetect(start);
        }

        public void StopDiscoverDevices()
        {
            _isDiscoveringDevices = false;
            bool stop = false;
            _mediaEngine.RoomDeviceDetect(stop);
        }

        /// <summary>
        /// Listeners get a Connecting event before the command is sent, so the UI can change state
        /// even if the engine never answers; the address goes out with connectAuto.
        /// </summary>
        public void SendConnectCommand(string ip)
        {
            RoomDeviceStatusChangedEventArgs e = new RoomDeviceStatusChangedEventArgs();
            e.Type = RoomDeviceStatusType.Connecting;
            e.BoolValue = true;
            if (RoomDeviceStatusChanged != null)
            {
                RoomDeviceStatusChanged(this, e);
            }
            
            sendDeviceCommand(RoomControlDefines.ROOM_COMMAND_CONNECT_AUTO, ip);
        }

        public void SendPasswordCommand(string password)
        {
            sendDeviceCommand(RoomControlDefines.ROOM_COMMAND_PASSWORD, password);
        }

        /// <summary>
        /// The Disconnecting event precedes the command; the later Disconnect event depends on the
        /// connection flag in the notification handler.
        /// </summary>
        public void SendDisconnectCommand()
        {
            RoomDeviceStatusChangedEventArgs e = new RoomDeviceStatusChangedEventArgs();
            e.Type = RoomDeviceStatusType.Disconnecting;
            e.BoolValue = true;
            if (RoomDeviceStatusChanged != null)
            {
                RoomDeviceStatusChanged(this, e);
            }

            sendDeviceCommand(RoomControlDefines.ROOM_COMMAND_DISCONNECT, RoomControlDefines.ROOM_STRING_NULL);
        }

        public void SendMuteCommand()
        {
            sendDeviceCommand(RoomControlDefines.ROOM_COMMAND_MUTE, RoomControlDefines.ROOM_PARAM_ON);
        }

        public void SendUnmuteCommand()
        {
            sendDeviceCommand(RoomControlDefines.ROOM_COMMAND_MUTE, RoomControlDefines.ROOM_PARAM_OFF);
        }

        /// <summary>
        /// The volume is sent as its decimal text with no range check here.
        /// </summary>
        public void SendSetVolumeCommand(int volume)
        {
            string volumeStr = volume.ToString();
            sendDeviceCommand(RoomControlDefines.ROOM_COMMAND_VOLUME, volumeStr);
        }

        /// <summary>
        /// The address is stored before sending so it is available while the device reports the
        /// call as opened.
        /// </summary>
        public void SendCallCommand(string remoteParty)
        {
            this.OutgoingCallAddress = remoteParty;

            sendDeviceCommand(RoomControlDefines.ROOM_COMMAND_OUTGOING_CALL, remoteParty);
            
        }

        /// <summary>
        /// The status is set locally right after sending, so listeners see Disconnected without
        /// waiting for a device notification; if already Disconnected no event fires.
        /// </summary>
        public void SendHangupCommand()
        {
            sendDeviceCommand(RoomControlDefines.ROOM_COMMAND_HANGUP, RoomControlDefines.ROOM_STRING_NULL);
            this.RoomDeviceCallStatus = RoomDeviceCallStatus.Disconnected;
        }

        /// <summary>
        /// Answer and reject share the incomingCall command and differ only in the parameter.
        /// </summary>
        public void SendAnswerIncomingCallCommand()
        {
            sendDeviceCommand(RoomControlDefines.ROOM_COMMAND_INCOMING_CALL, RoomControlDefines.ROOM_PARAM_ANSWER);
        }

        public void SendRejectIncomingCallCommand()
        {
            sendDeviceCommand(RoomControlDefines.ROOM_COMMAND_INCOMING_CALL, RoomControlDefines.ROOM_PARAM_REJECT);
        }

        public void SendDTMFCommand(string key)
        {
            sendDeviceCommand(RoomControlDefines.ROOM_COMMAND_DTMF, key);
        }

        #endregion IRoomControlManager implementation

        #region private methods
        /// <summary>
        /// Unsubscribing first removes any existing subscription of these same handlers, since
        /// delegates built from the same method and target compare equal, so calling this again
        /// does not double the events.
        /// </summary>
        private void registerEvents()
        {
            unregisterEvents();

            _mediaEventDispatcher.RoomDeviceArrayUpdateReceived += new EventHandler<RoomDeviceArrayUpdateEventArgs>(_mediaEventDispatcher_RoomDeviceArrayUpdateReceived);
            _mediaEventDispatcher.RoomDeviceCommandReceived += new EventHandler<ServiceEngine.RoomDeviceCommandReceivedEventArgs>(_mediaEventDispatcher_RoomDeviceCommandReceived);
        }

        private void unregisterEvents()
        {
            _mediaEventDispatcher.RoomDeviceArrayUpdateReceived -= new EventHandler<RoomDeviceArrayUpdateEventArgs>(_mediaEventDispatcher_RoomDeviceArrayUpdateReceived);
            _mediaEventDispatcher.RoomDeviceCommandReceived -= new EventHandler<ServiceEngine.RoomDeviceCommandReceivedEventArgs>(_mediaEventDispatcher_RoomDeviceCommandReceived);
        }

        private void sendDeviceCommand(String type, String value)
        {
            _mediaEngine.SendRoomDeviceCommand(type, value);
        }
        #endregion private methods

        #region event handler

        /// <summary>
        /// Any device list arriving ends the discovering state, whether or not StartDiscoverDevices
        /// was called, and the dispatcher's arguments are forwarded unchanged.
        /// </summary>
        void _mediaEventDispatcher_RoomDeviceArrayUpdateReceived(object sender, RoomDeviceArrayUpdateEventArgs e)
        {
            _isDiscoveringDevices = false;
            if (RoomDeviceArrayUpdateReceived != null)
                RoomDeviceArrayUpdateReceived(this, e);
        }

        /// <summary>
        /// Translates one device notification: the switch fills a status event for known types and
        /// may update connection or call state, then the block after it decides which status events
        /// to raise. Call notifications update call status only; a disconnect is raised only when
        /// it follows a connection; everything else is raised as built.
        /// </summary>
        void _mediaEventDispatcher_RoomDeviceCommandReceived(object sender, RoomDeviceCommandReceivedEventArgs e)
        {
            RoomDeviceStatusChangedEventArgs statusChangedArgs = new RoomDeviceStatusChangedEventArgs();

            #region set data to statusChangedArgs
            // Case labels are literals because the defines are not constants; an unknown type
            // leaves the event args unfilled but still reaches the raise step below and is passed
            // on as built.
            switch (e.m_type)
            {
                case "mute":
                    {
                        statusChangedArgs.Type = RoomDeviceStatusType.Mute;
                        bool value = false;
                        if (e.m_value == RoomControlDefines.ROOM_NOTIFY_VALUE_ON)
                            value = true;
                        statusChangedArgs.BoolValue = value;
                    }
                    break;
                case "volume":
                    {
                        statusChangedArgs.Type = RoomDeviceStatusType.Volume;
                        // Convert.ToInt32 returns 0 for a null value and throws for text that is
                        // not an integer, which would stop the handler before any event is raised.
                        int value = Convert.ToInt32(e.m_value);
                        statusChangedArgs.IntValue = value;
                    }
                    break;
                case "deviceName":
                    {
                        statusChangedArgs.Type = RoomDeviceStatusType.DeviceName;
                        statusChangedArgs.StringValue = e.m_value;
                    }
                    break;
                case "autoanswer":
                    {
                        statusChangedArgs.Type = RoomDeviceStatusType.Autoanswer;
                        bool value = false;
                        if (e.m_value == RoomControlDefines.ROOM_NOTIFY_VALUE_YES)
                            value = true;
                        statusChangedArgs.BoolValue = value;
                    }
                    break;
                case "callinfo":
                    {
                        statusChangedArgs.Type = RoomDeviceStatusType.InCall;
                        bool value = false;
                        if (e.m_value == RoomControlDefines.ROOM_NOTIFY_VALUE_YES)
                            value = true;
                        statusChangedArgs.BoolValue = value;

                        // A no here sets the call status to Disconnected first, so
                        // RoomDeviceCallStatusChanged fires before the InCall status event raised
                        // after the switch.
                        if (value == false)
                        {
                            this.RoomDeviceCallStatus = RoomDeviceCallStatus.Disconnected;
                        }
                    }
                    break;
                case "connect":
                    {
                        statusChangedArgs.Type = RoomDeviceStatusType.Connect;
                        bool value = false;
                        // A failed connect leaves the connection flag as it was; only success sets
                        // it.
                        if (e.m_value == RoomControlDefines.ROOM_NOTIFY_VALUE_SUCCESS)
                        {
                            value = true;
                            _isRoomControlConnected = true;
                        }

                        statusChangedArgs.BoolValue = value;
                    }
                    break;
                case "disconnect":
                    {
                        statusChangedArgs.Type = RoomDeviceStatusType.Disconnect;
                        bool value = true;
                        statusChangedArgs.BoolValue = value;

                        // Example: connect success, then disconnect gives flag true and one
                        // Disconnect event; a second disconnect right after finds the flag false
                        // and is swallowed.
                        if (_isRoomControlConnected == true)
                        {
                            _isNeedToSendDisconnectedEvent = true;
                        }
                        else
                        {
                            _isNeedToSendDisconnectedEvent = false;
                        }

                        _isRoomControlConnected = false;
                    }
                    break;
                case "outgoingCall":
                    {
                        // No status event args are filled for call notifications; the call state
                        // reaches listeners only through the RoomDeviceCallStatus setter inside
                        // parseCallString.
                        _isOutgoingCall = true;
                        parseCallString(e.m_value);
                    }
                    break;
                case "incomingCall":
                    {
                        _isOutgoingCall = false;
                        parseCallString(e.m_value);
                    }
                    break;
                case "password":
                    {
                        statusChangedArgs.Type = RoomDeviceStatusType.Authentication;

                        // Maps the password value to an authentication code: need 1, success 0,
                        // failed or reject 2; other values leave IntValue untouched.
                        switch (e.m_value)
                        {
                            /* 0:success,1:need,2:failed */
                            case "need":
                                {
                                    statusChangedArgs.IntValue = 1;
                                }
                                break;
                            case "success":
                                {
                                    statusChangedArgs.IntValue = 0;
                                }
                                break;
                            case "failed":
                            case "reject":
                                {
                                    statusChangedArgs.IntValue = 2;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                default:
                    break;
            }
            #endregion set data to statusChangedArgs

            // Incoming and outgoing call notifications stop here, having already been reported
            // through the call-status event.
            if (e.m_type != RoomControlDefines.ROOM_COMMAND_INCOMING_CALL &&
                e.m_type != RoomControlDefines.ROOM_COMMAND_OUTGOING_CALL)
            {
                // The disconnect decision uses the value computed in the switch, not the flag
                // itself, which the switch has already cleared.
                if (e.m_type == RoomControlDefines.ROOM_COMMAND_DISCONNECT)
                {
                    if (_isNeedToSendDisconnectedEvent == true)
                    {
                        if (RoomDeviceStatusChanged != null)
                            RoomDeviceStatusChanged(this, statusChangedArgs);
                    }
                    else
                    {
                    }
                }
                else
                {
                    if (RoomDeviceStatusChanged != null)
                        RoomDeviceStatusChanged(this, statusChangedArgs);

                    /* need send connect event */
                    if ((statusChangedArgs.IntValue == 0) && (e.m_type == RoomControlDefines.ROOM_COMMAND_PASSWORD))
                    {
                        _isRoomControlConnected = true;
                        if (RoomDeviceStatusChanged != null)
                        {
                            RoomDeviceStatusChangedEventArgs connectEventArgs = new RoomDeviceStatusChangedEventArgs();
                            connectEventArgs.Type = RoomDeviceStatusType.Connect;
                            connectEventArgs.BoolValue = true;

                            RoomDeviceStatusChanged(this, connectEventArgs);
                        }
                    }
                }
                
            }
        }

        /* callString = "Near|7154|2016-09-15 09:37:09|peer|callStatus|ringing|1"
         *             -----------------------------------------------------------
         *                      |               |                     |
         *                      |    index      |  call State         | status 
         *                      |               |                     |
         *                      |    Near:   receive / send           |  ringing        incoming call
         *                      |                                     |  disconnecting   disconnect
         *                      |                                     |  connecting      connecting
         *                      |                                     |  connected       connected
         *                      |                                     |  opened          call; than wait remote answer 
         *                      |    Peer: talk endpoint                |  ---
        */
        private void parseCallString(string callString)
        {
            #region call status
            // Matching is by substring anywhere in the whole string, tested in this order so the
            // first hit wins; disconnecting and disconnected are checked before connecting and
            // connected because they contain those words. Example:
            // "Near|7154|...|peer|callStatus|ringing|1" has no opened but has ringing, so the
            // status becomes Incoming. A string with none of the words leaves the status
            // unchanged, and a null string throws on the first Contains.
            if (callString.Contains(RoomControlDefines.ROOM_NOTIFY_VALUE_OPENED))
            {
                this.RoomDeviceCallStatus = RoomDeviceCallStatus.Ringing;
            }
            else if (callString.Contains(RoomControlDefines.ROOM_NOTIFY_VALUE_RINGING))
            {
                this.RoomDeviceCallStatus = RoomDeviceCallStatus.Incoming;
            }
            else if (callString.Contains(RoomControlDefines.ROOM_NOTIFY_VALUE_DISCONNECTING))
            {
                this.RoomDeviceCallStatus = RoomDeviceCallStatus.Disconnecting;
            }
            else if (callString.Contains(RoomControlDefines.ROOM_NOTIFY_VALUE_CONNECTING))
            {
                this.RoomDeviceCallStatus = RoomDeviceCallStatus.Connecting;
            }
            else if (callString.Contains(RoomControlDefines.ROOM_NOTIFY_VALUE_DISCONNECTED))
            {
                this.RoomDeviceCallStatus = RoomDeviceCallStatus.Disconnected;
            }
            else if (callString.Contains(RoomControlDefines.ROOM_NOTIFY_VALUE_CONNECTED))
            {
                this.RoomDeviceCallStatus = RoomDeviceCallStatus.Connected;
            }
            #endregion call status
            // Reads the status after any update, so an unrecognised string still clears the
            // address unless the status was already Ringing.
            if (RoomDeviceCallStatus != RoomDeviceCallStatus.Ringing)
            {
                this.OutgoingCallAddress = "";
            }
        }

        #endregion event handler
    }
}
