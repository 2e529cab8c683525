/*
 * Parses meeting-collaboration status notifications and turns them into concrete notification
 * objects. The envelope carries a MeetingStatusNotificationData whose type string selects the kind
 * of event. Its optional value holds one flat set of fields that the different kinds draw from.
 * The data's GetExplicitResponseObject forwards to the value's method, which matches the type and
 * builds a typed notification from the fields that kind needs. Without a value, only RestartNeeded
 * can be produced, and unmatched types give null, so callers must check the result before use.
 */
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    [DataContract]
    public class MeetingStatusNotification : IResponse
    {
        private string _source;
        private string _event;
        private MeetingStatusNotificationData _value;

        [DataMember(IsRequired = true)]
        public string source
        {
            get { return _source; }
            set { _source = value; }
        }

        [DataMember(IsRequired = true)]
        public string @event
        {
            get { return _event; }
            set { _event = value; }
        }

        [DataMember(IsRequired = true)]
        public MeetingStatusNotificationData value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Always true with an empty GetError, since the status notification itself carries no
        /// success flag.
        /// </summary>
        public bool IsOK()
        {
            return true;
        }

        public string GetError()
        {
            return string.Empty;
        }
    }

    [DataContract]
    public class MeetingStatusNotificationData
    {
        private string _type;
        private MeetingStatusNotificationDataValue _value;

        /// <summary>
        /// Required discriminator string; compared without regard to case, its text decides which
        /// notification object is created.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string type
        {
            get { return _type; }
            set { _type = value; }
        }

        [DataMember(IsRequired = false)]
        public MeetingStatusNotificationDataValue value
        {
            get { return _value; }
            set { _value = value; }
        }

        // Simple wrapper that allows us to directly access the response type
        public object GetExplicitResponseObject()
        {
            // When a value is present, the type is handed to the value's dispatcher, which has no
            // RestartNeeded entry. So a RestartNeeded message that includes a value yields null.
            if (value != null)
            {
                return value.GetExplicitResponseObject(type);
            }
            else
            {
                // Without a value, only RestartNeeded is recognised. type must be non-null here,
                // or the Equals call throws.
                if (type.Equals("RestartNeeded", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    RestartNeededNotification or = new RestartNeededNotification();
                    return or;
                }
                else
                {
                    return null;
                }
            }
        }
    }


    [DataContract]
    public class MeetingStatusNotificationDataValue
    {
        /// <summary>
        /// All kinds share these optional fields, and each kind reads only some of them. Booleans
        /// absent from the message keep their default of false.
        /// </summary>
        private bool _status;
        private string _sender;
        private string _participant;
        private bool _recordingCtrl;
        private bool _roomCtrlDial;
        private bool _roomCtrlHangup;
        private bool _endMeeting;
        private bool _shareContent;
        private bool _approved;
        private string _key;
        private string _description;
        private string _dialString;
        /// <summary>
        /// Nullable, so a StageUpdated message can keep a missing flag distinct from an explicit
        /// false.
        /// </summary>
        private bool? _hideMenu;
        private bool? _showContent;

        [DataMember(IsRequired = false)]
        public bool status
        {
            get { return _status; }
            set { _status = value; }
        }

        [DataMember(IsRequired = false)]
        public string sender
        {
            get { return _sender; }
            set { _sender = value; }
        }

        [DataMember(IsRequired = false)]
        public string participant
        {
            get { return _participant; }
            set { _participant = value; }
        }

        [DataMember(IsRequired = false)]
        public bool RecordingCtrl
        {
            get { return _recordingCtrl; }
            set { _recordingCtrl = value; }
        }

        [DataMember(IsRequired = false)]
        public bool RoomCtrlDial
        {
            get { return _roomCtrlDial; }
            set { _roomCtrlDial = value; }
        }

        [DataMember(IsRequired = false)]
        public bool RoomCtrlHangup
        {
            get { return _roomCtrlHangup; }
            set { _roomCtrlHangup = value; }
        }

        [DataMember(IsRequired = false)]
        public bool EndMeeting
        {
            get { return _endMeeting; }
            set { _endMeeting = value; }
        }

        [DataMember(IsRequired = false)]
        public bool ShareContent
        {
            get { return _shareContent; }
            set { _shareContent = value; }
        }

        [DataMember(IsRequired = false)]
        public bool approved
        {
            get { return _approved; }
            set { _approved = value; }
        }

        [DataMember(IsRequired = false)]
        public string key
        {
            get { return _key; }
            set { _key = value;  }
        }

        [DataMember(IsRequired = false)]
        public string description
        {
            get { return _description; }
            set { _description = value; }
        }

        [DataMember(IsRequired = false)]
        public string dialString
        {
            get { return _dialString; }
            set { _dialString = value; }
        }

        [DataMember(IsRequired = false)]
        public bool? hideMenu
        {
            get {return _hideMenu;}
            set { _hideMenu = value; }
        }

        [DataMember(IsRequired = false)]
        public bool? showContent
        {
            get { return _showContent; }
            set { _showContent = value; }
        }


        // Simple wrapper to create and return a explicit objects; used by other functions
        public object GetExplicitResponseObject(string dataType)
        {
            // Each branch compares the type case-insensitively with the invariant culture, so
            // "joined" and "JOINED" both build a JoinNotification. The names are all distinct, so
            // branch order does not change the outcome.
            if (dataType.Equals("Recording", System.StringComparison.InvariantCultureIgnoreCase))
            {
                // Recording and Muted both read the shared status field, so the same boolean means
                // recording state or mute state depending on type.
                RecordingNotification obj = new RecordingNotification(this.status);
                return obj;
            }
            else if (dataType.Equals("Joined", System.StringComparison.InvariantCultureIgnoreCase))
            {
                JoinNotification obj = new JoinNotification(participant);
                return obj;
            }
            else if (dataType.Equals("Left", System.StringComparison.InvariantCultureIgnoreCase))
            {
                LeaveNotification obj = new LeaveNotification(participant);
                return obj;
            }
            else if (dataType.Equals("Chat", System.StringComparison.InvariantCultureIgnoreCase))
            {
                // The chat notification is built from the sender field, as the value has no
                // separate chat text field.
                ChatNotification obj = new ChatNotification(sender);
                return obj;
            }
            else if (dataType.Equals("Privileges", System.StringComparison.InvariantCultureIgnoreCase))
            {
                // Privileges copies five booleans in a fixed positional order. All share one type,
                // so swapped arguments would still compile.
                PrivilegesNotification obj = new PrivilegesNotification(RecordingCtrl, RoomCtrlDial, RoomCtrlHangup, EndMeeting, ShareContent);
                return obj;
            }
            else if (dataType.Equals("PresentationRights", System.StringComparison.InvariantCultureIgnoreCase))
            {
                // Pairs the participant with the approved flag.
                PresentationRightsNotification obj = new PresentationRightsNotification(participant, approved);
                return obj;
            }
            else if (dataType.Equals("DialedEpJoined", System.StringComparison.InvariantCultureIgnoreCase))
            {
                // DialedEpJoined and DialedEpLeft both read only dialString.
                DialedEpJoinedNotification obj = new DialedEpJoinedNotification(dialString);
                return obj;
            }
            else if (dataType.Equals("DialedEpLeft", System.StringComparison.InvariantCultureIgnoreCase))
            {
                DialedEpLeftNotification obj = new DialedEpLeftNotification(dialString);
                return obj;
            }
            else if (dataType.Equals("Meeting", System.StringComparison.InvariantCultureIgnoreCase))
            {
                // Meeting takes key and description from the value.
                MeetingNotification obj = new MeetingNotification(key, description);
                return obj;
            }
            else if (dataType.Equals("StageUpdated", System.StringComparison.InvariantCultureIgnoreCase))
            {
                // showContent comes before hideMenu here, and both pass through as nullable.
                StageUpdateNotification obj = new StageUpdateNotification(showContent, hideMenu);
                return obj;
            }
            else if (dataType.Equals("Muted", System.StringComparison.InvariantCultureIgnoreCase))
            {
                MuteNotification obj = new MuteNotification(status);
                return obj;
            }

            // Unknown types, including RestartNeeded, end here with null.
            return null;
        }
    }
}
