/*
 * Represents a recording state change as the fixed type tag "Recording" and a value holding the
 * boolean status given to the constructor.
 */
namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    public class RecordingNotification
    {
        private RecordingNotificationValue _value;

        public RecordingNotificationValue value
        { 
            get { return _value; }
            set { _value = value; }
        }

        public string type = "Recording";

        /// <summary>
        /// Built from the status field of a meeting status value; true and false are stored as
        /// given.
        /// </summary>
        public RecordingNotification(bool statusValue)
        {
            this.value = new RecordingNotificationValue(statusValue);    
        }
    }

    public class RecordingNotificationValue
    {
        private bool _status;

        public bool status
        { 
            get { return _status;}
            set { _status = value; }
        }

        public RecordingNotificationValue(bool value)
        {
            this.status = value;
        }

    }
}
