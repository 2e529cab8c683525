/*
 * Represents a participant-joined event as the fixed type tag "Joined" with a value object holding
 * the participant string passed to the constructor.
 */
namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    public class JoinNotification
    {
        private JoinNotificationValue _value;

        public JoinNotificationValue value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string type = "Joined";

        /// <summary>
        /// The value is created here at construction, storing the participant string as given, null
        /// included.
        /// </summary>
        public JoinNotification(string participantValue)
        {
            this.value = new JoinNotificationValue(participantValue);
        }

    }

    public class JoinNotificationValue
    {
        private string _participant;

        public string participant
        {
            get { return _participant; }
            set { _participant = value; }
        }

        public JoinNotificationValue(string value)
        {
            this.participant = value;
        }
    }
}
