/*
 * Builds a notification tagged "Meeting" whose value pairs a key with a description, both copied
 * from the constructor arguments in that order.
 */
namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    public class MeetingNotification
    {
        private MeetingNotificationValue value_;
        public MeetingNotificationValue value { get { return value_; } set { value_ = value; } }
        public string type = "Meeting";
        /// <summary>
        /// Both string arguments are matched only by position, so swapping them would put the
        /// description in key without any error, since nothing checks either value.
        /// </summary>
        public MeetingNotification(string strKey, string strDescription)
        {
            value = new MeetingNotificationValue(strKey, strDescription);
        }
    }

    public class MeetingNotificationValue
    {
        private string key_;
        public string key { get { return key_; } set { key_ = value; } }
        private string description_;
        public string description { get { return description_; } set { description_ = value; } }
        public MeetingNotificationValue(string strKey, string strDescription)
        {
            key = strKey;
            description = strDescription;
        }
    }
}
