/*
 * Builds the matching notification for an endpoint that left. The constructor wraps the given dial
 * string in a value object, and the type field carries "DialedEpLeft". Apart from that tag, both
 * classes here have the same shape as the joined notification.
 */
namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    public class DialedEpLeftNotification
    {
        private DialedEpLeftNotificationValue value_;
        public DialedEpLeftNotificationValue value { get { return value_; } set{ value_ = value;} }
        public string type = "DialedEpLeft";
        public DialedEpLeftNotification(string dialString)
        {
            value = new DialedEpLeftNotificationValue(dialString);
        }
    }

    public class DialedEpLeftNotificationValue
    {
        private string dialString_;
        public string dialString { get { return dialString_; } set { dialString_ = value; } }
        public DialedEpLeftNotificationValue(string dialValue)
        {
            dialString = dialValue;
        }
    }
}
