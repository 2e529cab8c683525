/*
 * Represents a participant-left event as the fixed type tag "Left" with a value object holding the
 * participant string passed to the constructor.
 */
namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    public class LeaveNotification
    {
        private LeaveNotificationValue _value;

        public LeaveNotificationValue value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string type = "Left";

        /// <summary>
        /// The value is created here at construction, storing the participant string as given, null
        /// included.
        /// </summary>
        public LeaveNotification(string participantValue)
        {
            this.value = new LeaveNotificationValue(participantValue);
        }

    }

    public class LeaveNotificationValue
    {
        private string _participant;

        public string participant
        {
            get { return _participant; }
            set { _participant = value; }
        }

        public LeaveNotificationValue(string value)
        {
            this.participant = value;
        }
    }
}
