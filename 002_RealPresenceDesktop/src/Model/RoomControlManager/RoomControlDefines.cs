/*
 * Defines the string vocabulary exchanged with a room device through the media engine: command
 * names sent out, the parameter values they carry, and the notification types and values that come
 * back, plus two event-argument classes for call-status and authentication changes. Most
 * notification type constants are assigned from the command constants, so a notification about a
 * command arrives with the same type text as the command. The fields are static readonly rather
 * than const, so they cannot serve as switch case labels; the manager's switch repeats the same
 * literals, and both places must change together.
 */
using System;

namespace RealPresenceDesktop.Model.RoomControlManager
{
    #region Event Args

    /// <summary>
    /// Carries a room call state change; RoomControlManager fills both properties from its own
    /// state inside its RoomDeviceCallStatus setter, so IsOutgoingCall reflects whatever the last
    /// outgoingCall or incomingCall notification set before the status changed.
    /// </summary>
    public class RoomDeviceCallStatusChangedEventArgs : EventArgs
    {
        private RoomDeviceCallStatus m_status;
        private bool m_isOutgoingCall;

        public RoomDeviceCallStatus Status
        {
            get { return m_status; }
            set
            {
                if (m_status != value)
                {
                    m_status = value;
                }
            }
        }
        public bool IsOutgoingCall
        {
            get { return m_isOutgoingCall; }
            set
            {
                if (m_isOutgoingCall != value)
                {
                    m_isOutgoingCall = value;
                }
            }
        }
    }
    /// <summary>
    /// Carries whether the room device is asking for a password before it accepts the connection.
    /// </summary>
    public class RoomDeviceAuthenticationChangedEventArgs : EventArgs
    {
        private bool m_isNeedPassword;

        public bool IsNeedPassword
        {
            get { return m_isNeedPassword; }
            set
            {
                if (m_isNeedPassword != value)
                {
                    m_isNeedPassword = value;
                }
            }
        }
    }

    #endregion Event Args

	/// <summary>
	/// Static holder of the protocol strings; it has no instance members, and values are compared
	/// by exact, case-sensitive string equality wherever they are matched.
	/// </summary>
	public class RoomControlDefines
	{
		#region COMMAND API definitions

		/// <summary>
		/// Command names passed as the type argument of the media engine's room device command
		/// call; the value argument is a parameter below, a free string such as an address or
		/// password, or a number.
		/// </summary>
		public static readonly String ROOM_COMMAND_START = "start";
		public static readonly String ROOM_COMMAND_STOP = "stop";
        public static readonly String ROOM_COMMAND_CLEAR = "clear";
        public static readonly String ROOM_COMMAND_CONNECT_AUTO = "connectAuto";
        public static readonly String ROOM_COMMAND_CONNECT_MANUAL = "connectManual";
        public static readonly String ROOM_COMMAND_DISCONNECT = "disconnect";
        public static readonly String ROOM_COMMAND_OUTGOING_CALL = "outgoingCall";
        public static readonly String ROOM_COMMAND_INCOMING_CALL = "incomingCall";
        public static readonly String ROOM_COMMAND_HANGUP = "hangup";
        public static readonly String ROOM_COMMAND_MUTE = "mute";
        public static readonly String ROOM_COMMAND_VOLUME = "volume";
        public static readonly String ROOM_COMMAND_ALL = "all";
		public static readonly String ROOM_COMMAND_WAKE = "wake";
		public static readonly String ROOM_COMMAND_SLEEP = "sleep";
        public static readonly String ROOM_COMMAND_NOTIFY = "notify";
        public static readonly String ROOM_COMMAND_PASSWORD = "password";
        /// <summary>
        /// This value contains a space, so the token is sent and matched with the space included.
        /// </summary>
        public static readonly String ROOM_COMMAND_VOLUME_RANGE = "volume range";
        public static readonly String ROOM_COMMAND_SYSTEM_NAME = "systemname";
        public static readonly String ROOM_COMMAND_DEVICE_NAME = "deviceName";
        public static readonly String ROOM_COMMAND_CALL_INFO = "callinfo";
        public static readonly String ROOM_COMMAND_DTMF = "DTMF";
        public static readonly String ROOM_COMMAND_GEN_DIAL = "gendial";
        public static readonly String ROOM_COMMAND_ANTO_ANSWER = "autoanswer";
        public static readonly String ROOM_COMMAND_KEEPALIVE = "ususerkeepaliveh";
        public static readonly String ROOM_COMMAND_CALLSTATE = "callstate";

		#endregion COMMAND API definitions

		#region PARAM definitions
        /// <summary>
        /// Parameter values sent alongside a command; the mute commands send on or off, and
        /// incoming call handling sends answer or reject.
        /// </summary>
        public static readonly String ROOM_PARAM_REGISTER = "register";
        public static readonly String ROOM_PARAM_UNREGISTER = "unregister";
        public static readonly String ROOM_PARAM_NEAR = "near";
        public static readonly String ROOM_PARAM_AUTO = "auto";
		public static readonly String ROOM_PARAM_SET = "set";
        public static readonly String ROOM_PARAM_GET = "get";
        public static readonly String ROOM_PARAM_ALL = "all";
		public static readonly String ROOM_PARAM_RANGE = "range";
		public static readonly String ROOM_PARAM_CALLID = "callid";
        public static readonly String ROOM_PARAM_ANSWER = "answer";
        public static readonly String ROOM_PARAM_REJECT = "reject";
        public static readonly String ROOM_PARAM_CALLSTATUS = "callstatus";
        /// <summary>
        /// Same text as the notify values on and off, so a mute notification can be compared
        /// against either set.
        /// </summary>
        public static readonly String ROOM_PARAM_ON = "on";
        public static readonly String ROOM_PARAM_OFF = "off";

        #endregion PARAM definitions

        #region Notification API definitions
        /// <summary>
        /// Notification types; every one except connect reuses the matching command string, so the
        /// manager's switch on the incoming type mixes command and notification names.
        /// </summary>
        public static readonly String ROOM_NOTIFY_TYPE_CONNECT = "connect";
        public static readonly String ROOM_NOTIFY_TYPE_DISCONNECT = ROOM_COMMAND_DISCONNECT;
        public static readonly String ROOM_NOTIFY_VALUE_SUCCESS = "success";
        public static readonly String ROOM_NOTIFY_VALUE_FAILED = "failed";

        public static readonly String ROOM_NOTIFY_TYPE_OUTGOING_CALL = ROOM_COMMAND_OUTGOING_CALL;
        public static readonly String ROOM_NOTIFY_TYPE_INCOMING_CALL = ROOM_COMMAND_INCOMING_CALL;
        /// <summary>
        /// The call state words are matched as substrings, and disconnecting contains connecting
        /// while disconnected contains connected, so any substring test must check the longer
        /// disconnect words first.
        /// </summary>
        public static readonly String ROOM_NOTIFY_VALUE_CONNECTING = "connecting";
        public static readonly String ROOM_NOTIFY_VALUE_CONNECTED = "connected";
        public static readonly String ROOM_NOTIFY_VALUE_DISCONNECTING = "disconnecting";
        public static readonly String ROOM_NOTIFY_VALUE_DISCONNECTED = "disconnected";

        public static readonly String ROOM_NOTIFY_TYPE_MUTE = ROOM_COMMAND_MUTE;
        public static readonly String ROOM_NOTIFY_VALUE_ON = "on";
        public static readonly String ROOM_NOTIFY_VALUE_OFF = "off";

        public static readonly String ROOM_NOTIFY_TYPE_VOLUME = ROOM_COMMAND_VOLUME;

        public static readonly String ROOM_NOTIFY_TYPE_VOLUME_RANGE = ROOM_COMMAND_VOLUME_RANGE;

        public static readonly String ROOM_NOTIFY_TYPE_PASSWORD = ROOM_COMMAND_PASSWORD;
        /// <summary>
        /// Password notification value meaning the device wants a password; the manager maps it to
        /// authentication code 1.
        /// </summary>
        public static readonly String ROOM_NOTIFY_VALUE_NEED = "need";

        /// <summary>
        /// Opened marks an outgoing call waiting for the remote side and is mapped to the Ringing
        /// call status; ringing marks an incoming call and is mapped to Incoming.
        /// </summary>
        public static readonly String ROOM_NOTIFY_VALUE_RINGING = "ringing";
        public static readonly String ROOM_NOTIFY_VALUE_OPENED = "opened";

        public static readonly String ROOM_NOTIFY_TYPE_DEVICE_NAME = ROOM_COMMAND_DEVICE_NAME;

        public static readonly String ROOM_NOTIFY_TYPE_CALL_INFO = ROOM_COMMAND_CALL_INFO;
        /// <summary>
        /// Yes and no are the values of the callinfo and autoanswer notifications; only an exact
        /// yes counts as true.
        /// </summary>
        public static readonly String ROOM_NOTIFY_VALUE_YES = "yes";
        public static readonly String ROOM_NOTIFY_VALUE_NO = "no";
        public static readonly String ROOM_NOTIFY_VALUE_PEER = "peer";
        public static readonly String ROOM_NOTIFY_VALUE_NICCHANGED = "nicChanged";
        /// <summary>
        /// A reject password notification is treated like failed, giving authentication code 2.
        /// </summary>
        public static readonly String ROOM_NOTIFY_VALUE_REJECT = "reject";

        public static readonly String ROOM_NOTIFY_TYPE_ANTO_ANSWER = ROOM_COMMAND_ANTO_ANSWER;

        #endregion Notification API definitions

        #region connect password definitions

        public static readonly String ROOM_SECURITY_USERNAME = "US_user";

        #endregion connect password definitions

        #region common string defintions

        /// <summary>
        /// Used as the value argument for commands that take no parameter, such as disconnect and
        /// hangup.
        /// </summary>
        public static readonly String ROOM_STRING_NULL = "";

        #endregion common string defintions
    }
}
