/*
 * Builds a notification whose type field is fixed to "DialedEpJoined" and whose value wraps the
 * dial string given to the constructor. A caller needs only the dial string to get a complete
 * object.
 */
namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    public class DialedEpJoinedNotification
    {
        private DialedEpJoinedNotificationValue value_;
        public DialedEpJoinedNotificationValue value { get { return value_; } set{ value_ = value;} }

        public string type = "DialedEpJoined";

        public DialedEpJoinedNotification(string dialString)
        {
            value = new DialedEpJoinedNotificationValue(dialString);
        }
    }

    public class DialedEpJoinedNotificationValue
    {
        private string dialString_;
        public string dialString { get { return dialString_; } set { dialString_ = value; } }
        public DialedEpJoinedNotificationValue(string dialValue)
        {
            dialString = dialValue;
        }
    }
}
