/*
 * Holds the fixed string tokens of the room-control protocol: command names, command parameters,
 * notification types and notification values, plus a security user name. Several notification
 * types are defined as the matching command constants, so a command and its notification always
 * carry the same text. All members are static readonly strings, set once when the type is
 * initialized.
 */
using System;

namespace RealPresenceDesktop.Model.SmartPairing.RoomControl
{
    /// <summary>
    /// Every member is static, so callers use the class name; the public constructor creates an
    /// instance that holds no state.
    /// </summary>
    class RoomControlConstants
    {
        /// <summary>
        /// Command names mix case styles (connectAuto, systemname, deviceName, DTMF), so any exact
        /// comparison must use each spelling as written here.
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
        /// Unlike the other tokens this one contains a space, and ROOM_NOTIFY_TYPE_VOLUME_RANGE
        /// reuses it unchanged.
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
        
        /// <summary>
        /// Parameter tokens go with a command. Some share text with other groups, such as
        /// ROOM_PARAM_ALL and ROOM_COMMAND_ALL, but they are separate literals, so editing one does
        /// not change the other.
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
        public static readonly String ROOM_PARAM_ON = "on";
        public static readonly String ROOM_PARAM_OFF = "off";
        
        /// <summary>
        /// Notification types name what changed, and the ROOM_NOTIFY_VALUE_ entries give its new
        /// state. The connect type is its own literal, while disconnect reuses the command text.
        /// </summary>
        public static readonly String ROOM_NOTIFY_TYPE_CONNECT = "connect";
        /// <summary>
        /// Defined through the command constant, so the two stay identical if the command text
        /// changes.
        /// </summary>
        public static readonly String ROOM_NOTIFY_TYPE_DISCONNECT = ROOM_COMMAND_DISCONNECT;
        public static readonly String ROOM_NOTIFY_VALUE_SUCCESS = "success";
        public static readonly String ROOM_NOTIFY_VALUE_FAILED = "failed";
        public static readonly String ROOM_NOTIFY_TYPE_OUTGOING_CALL = ROOM_COMMAND_OUTGOING_CALL;
        public static readonly String ROOM_NOTIFY_TYPE_INCOMING_CALL = ROOM_COMMAND_INCOMING_CALL;
        public static readonly String ROOM_NOTIFY_VALUE_CONNECTING = "connecting";
        public static readonly String ROOM_NOTIFY_VALUE_CONNECTED = "connected";
        public static readonly String ROOM_NOTIFY_VALUE_DISCONNECTING = "disconnecting";
        public static readonly String ROOM_NOTIFY_VALUE_DISCONNECTED = "disconnected";
        public static readonly String ROOM_NOTIFY_TYPE_MUTE = ROOM_COMMAND_MUTE;
        /// <summary>
        /// Same text as ROOM_PARAM_ON and ROOM_PARAM_OFF, but declared separately.
        /// </summary>
        public static readonly String ROOM_NOTIFY_VALUE_ON = "on";
        public static readonly String ROOM_NOTIFY_VALUE_OFF = "off";
        public static readonly String ROOM_NOTIFY_TYPE_VOLUME = ROOM_COMMAND_VOLUME;
        public static readonly String ROOM_NOTIFY_TYPE_VOLUME_RANGE = ROOM_COMMAND_VOLUME_RANGE;
        public static readonly String ROOM_NOTIFY_TYPE_PASSWORD = ROOM_COMMAND_PASSWORD;
        public static readonly String ROOM_NOTIFY_VALUE_NEED = "need";
        public static readonly String ROOM_NOTIFY_VALUE_RINGING = "ringing";
        public static readonly String ROOM_NOTIFY_VALUE_OPENED = "opened";
        public static readonly String ROOM_NOTIFY_TYPE_DEVICE_NAME = ROOM_COMMAND_DEVICE_NAME;
        public static readonly String ROOM_NOTIFY_TYPE_CALL_INFO = ROOM_COMMAND_CALL_INFO;
        public static readonly String ROOM_NOTIFY_VALUE_YES = "yes";
        public static readonly String ROOM_NOTIFY_VALUE_NO = "no";
        public static readonly String ROOM_NOTIFY_VALUE_PEER = "peer";
        public static readonly String ROOM_NOTIFY_VALUE_NICCHANGED = "nicChanged";
        /// <summary>
        /// Same text as ROOM_PARAM_REJECT, declared separately.
        /// </summary>
        public static readonly String ROOM_NOTIFY_VALUE_REJECT = "reject";
        /// <summary>
        /// Keeps the ANTO spelling of the command constant it reuses.
        /// </summary>
        public static readonly String ROOM_NOTIFY_TYPE_ANTO_ANSWER = ROOM_COMMAND_ANTO_ANSWER;
        
        /// <summary>
        /// A fixed user name value kept beside the protocol tokens, outside the command, parameter
        /// and notification groups.
        /// </summary>
        public static readonly String ROOM_SECURITY_USERNAME = "US_user";
        
        public static readonly String ROOM_STRING_NULL = "";

        public RoomControlConstants()
        {
        }
    }
}
