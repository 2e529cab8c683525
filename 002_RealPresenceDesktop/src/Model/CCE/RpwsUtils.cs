/*
 * Turns RPWS JSON messages into typed objects and builds the text of outgoing requests. Parsing
 * takes two steps: ParseRootResponse reads only source and event, and GetResponseType looks up the
 * concrete class for that pair. ParseDetailResponse then reads the same JSON string again as that
 * class. ConvertToJson goes the other way for outgoing payloads, and GetRequestMethodFormat
 * supplies the call text that a payload is placed into. Both lookup tables are static and only
 * read within this class.
 */
using RealPresenceDesktop.Model.CCE.RpwsResponse;
using RealPresenceDesktop.Model.CCE.RpwsResponse.Auth;
using RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl;
using RealPresenceDesktop.Model.CCE.RpwsResponse.Location;
using RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab;
using RealPresenceDesktop.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace RealPresenceDesktop.Model.CCE
{
    public class RpwsUtils
    {
        /// <summary>
        /// The key is "source.event", compared ignoring case, so "Dratavia.Init" finds
        /// RpwsInitResponse. An event name containing a dot could collide with another source's
        /// key.
        /// </summary>
        private static Dictionary<String, Type> responseSourceEventAndTypeDict = new Dictionary<string, Type>(StringComparer.InvariantCultureIgnoreCase)
        {
            //dratavia domain
            {"dratavia.Disconnected", typeof(RpwsDisconnected)},
            {"dratavia.init", typeof(RpwsInitResponse)},
            {"dratavia.version", typeof(RpwsVersionResponse)},
            {"dratavia.ServiceListResponse", typeof(RpwsServiceListResponse)},
            {"dratavia.ServiceVersionResponse", typeof(ServiceVersionResponse)},
            {"dratavia.Log", typeof(LogResponse)},
            //auth domain
            {"auth.LoginResponse", typeof(LoginResponse)},
            //epctrl domain
            {"epctrl.ClickToJoinResponse", typeof(ClickToJoinResponse)},
            {"epctrl.CommandResponse", typeof(RpwsEpctrlCommandResponse)},
            {"epctrl.ConnectResponse", typeof(ConnectResponse) },
            {"epctrl.DisconnectResponse", typeof(DisconnectResponse)},
            {"epctrl.SetResponse", typeof(SetResponse)},
            {"epctrl.StatusChangeIndication", typeof(StatusChangeIndication)},
            {"epctrl.StatusIndication", typeof(StatusIndication)},
            {"epctrl.StatusResponse", typeof(StatusResponse)},
            {"epctrl.Unpair", typeof(Unpair)},
            //meetingCollab domain
            {"meetingCollab.Disconnected", typeof(Disconnected)},
            {"meetingCollab.Error", typeof(Error)},
            {"meetingCollab.JoinResponse", typeof(RpwsResponse.MeetingCollab.JoinResponse) },
            {"meetingCollab.MeetingStatusNotification", typeof(MeetingStatusNotification)},
            //location domain
            {"location.DevicesFoundAtLocation", typeof(DevicesFoundAtLocation)}
        };

        /// <summary>
        /// Decodes the text as UTF-8 and reads it as RpwsRootResponse. Source, event and value are
        /// required, so JSON missing any of them makes ReadObject throw rather than return null.
        /// </summary>
        public static RpwsRootResponse ParseRootResponse(string jsonStr)
        {
            RpwsRootResponse rpwsResponse = null;
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(RpwsRootResponse));
                rpwsResponse = (RpwsRootResponse)serializer.ReadObject(ms);
            }
            return rpwsResponse;
        }

        /// <summary>
        /// Decodes the same way as ParseRootResponse but into objectType. A null objectType makes
        /// the serializer constructor throw, so the result of GetResponseType must be checked
        /// before it is passed here.
        /// </summary>
        public static Object ParseDetailResponse(string jsonStr, Type objectType)
        {
            Object rpwsResponse = null;
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(objectType);
                rpwsResponse = serializer.ReadObject(ms);
            }
            return rpwsResponse;
        }

        /// <summary>
        /// Builds the key "source.event" and looks it up; for example ("epctrl",
        /// "StatusIndication") gives StatusIndication. A null source or event formats as empty
        /// text, so a null source with "init" gives ".init". An unknown pair leaves type null, and
        /// the caller must handle that before parsing the detail.
        /// </summary>
        public static Type GetResponseType(string responseSource, string responseEvent)
        {
            Type type = null;
            responseSourceEventAndTypeDict.TryGetValue(String.Format("{0}.{1}", responseSource, responseEvent), out type);
            return type;
        }

        /// <summary>
        /// Serializes by the runtime type of dataObject, not the declared Object, so the contract
        /// attributes on the actual class decide the member names. dataObject must be non-null. The
        /// whole stream is decoded as UTF-8 to produce the result.
        /// </summary>
        public static string ConvertToJson(Object dataObject)
        {
            String jsonStr = String.Empty;
            using (MemoryStream ms = new MemoryStream())
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(dataObject.GetType());
                serializer.WriteObject(ms, dataObject);
                jsonStr = Encoding.UTF8.GetString(ms.ToArray());
            }
            return jsonStr;
        }


        /// <summary>
        /// Each value is call text with one {0} slot for String.Format. The last two wrap the slot
        /// in single quotes, so the argument lands as a quoted string: RPWS_GO with home gives
        /// dratavia.mainWindow.go('home'). All other entries insert the argument unquoted.
        /// </summary>
        private static Dictionary<RPWS_REQUEST_TYPE, string> requestTypeAndMethodNameDict = new Dictionary<RPWS_REQUEST_TYPE, string>()
        {
            //rpws domain
            {RPWS_REQUEST_TYPE.RPWS_SET_LOG_LEVEL, "dratavia.setLogLevel({0})"},
            {RPWS_REQUEST_TYPE.RPWS_GET_VERSION, "dratavia.getVersion({0})"},
            {RPWS_REQUEST_TYPE.RPWS_SERVICE_LIST_REQUEST, "dratavia.ServiceListRequest({0})"},
            {RPWS_REQUEST_TYPE.RPWS_SERVICE_VERSION_REQUEST, "dratavia.ServiceVersionRequest({0})"},
            {RPWS_REQUEST_TYPE.RPWS_SELECT_VIEW, "dratavia.SelectView({0})"},
            //auth domain
            {RPWS_REQUEST_TYPE.RPWS_AUTH_LOGIN, "dratavia.auth.Login({0})"},
            //epctrl domain
            {RPWS_REQUEST_TYPE.RPWS_EPCTRL_CONNECT_REQUEST, "dratavia.epctrl.ConnectRequest({0})"},
            {RPWS_REQUEST_TYPE.RPWS_EPCTRL_DISCONNECT_REQUEST, "dratavia.epctrl.DisconnectRequest({0})"},
            {RPWS_REQUEST_TYPE.RPWS_EPCTRL_CLICK_TO_JOIN_REQUEST, "dratavia.epctrl.ClickToJoinRequest({0})"},
            {RPWS_REQUEST_TYPE.RPWS_EPCTRL_SET_REQUEST, "dratavia.epctrl.SetRequest({0})"},
            {RPWS_REQUEST_TYPE.RPWS_EPCTRL_STATUS_REQUEST, "dratavia.epctrl.StatusRequest({0})"},
            {RPWS_REQUEST_TYPE.RPWS_EPCTRL_COMMAND_REQUEST, "dratavia.epctrl.CommandRequest({0})"},
            {RPWS_REQUEST_TYPE.RPWS_EPCTRL_WAKE_EP, "dratavia.epctrl.WakeEp({0})"},
            //meetingCollab domain
            {RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_JOIN, "dratavia.meetingCollab.JoinRequest({0})"},
            {RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_START_RECORDING, "dratavia.meetingCollab.StartRecording({0})"},
            {RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_STOP_RECORDING, "dratavia.meetingCollab.StopRecording({0})"},
            {RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_DIAL_TO_EP_REQUEST, "dratavia.meetingCollab.DialToEpRequest({0})"},
            {RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_HANG_UP_EP_REQUEST, "dratavia.meetingCollab.HangupEpRequest({0})"},
            {RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_LEAVE, "dratavia.meetingCollab.Leave({0})"},
            {RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_HANG_UP_ALL, "dratavia.meetingCollab.EndMeeting({0})"},
            //location domain
            {RPWS_REQUEST_TYPE.RPWS_LOCATION_SET_MY_LOCATION, "dratavia.location.SetMyLocation({0})"},
            {RPWS_REQUEST_TYPE.RPWS_LOCATION_FIND_DEVICES_BY_LOCATION, "dratavia.location.FindDevicesByLocation({0})"},
            {RPWS_REQUEST_TYPE.RPWS_SET_VIEW, "dratavia.mainWindow.setView('{0}')"},
            {RPWS_REQUEST_TYPE.RPWS_GO, "dratavia.mainWindow.go('{0}')"}
        };


        public static string GetRequestMethodFormat(RPWS_REQUEST_TYPE requestType)
        {
            string methodFormat = string.Empty;
            // On a miss, TryGetValue resets methodFormat to null. The caller therefore gets null,
            // not the initial empty string, after a debug log entry.
            if (requestTypeAndMethodNameDict.TryGetValue(requestType, out methodFormat))
            {
                //nothing to do.
            }
            else
            {
                LogManager.Debug(String.Format("The request method type [{0}] does not eixst in dictionary.", requestType.ToString()));
            }
            return methodFormat;
        }


        public static RPWS_ERROR_KEY_TYPE GetErrorKeyType(string errorKey)
        {
            RPWS_ERROR_KEY_TYPE errorKeyType = RPWS_ERROR_KEY_TYPE.UNKNOWN;
            if (!string.IsNullOrEmpty(errorKey))
            {
                // Null or empty keys return UNKNOWN without parsing. Otherwise TryParse matches
                // enum names case-sensitively and also accepts numeric text. On failure it
                // overwrites errorKeyType with the enum's zero value, which equals UNKNOWN only if
                // UNKNOWN is defined as zero.
                Enum.TryParse<RPWS_ERROR_KEY_TYPE>(errorKey, out errorKeyType);
            }
            return errorKeyType;
        }
    }
}
