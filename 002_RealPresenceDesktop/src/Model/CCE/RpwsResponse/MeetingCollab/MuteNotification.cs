/*
 * Builds a notification tagged "Muted" whose value carries one boolean status taken from the
 * constructor.
 */
namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    public class MuteNotification
    {
        private MuteNotificationValue value_;
        public MuteNotificationValue value { get { return value_; } set{ value_ = value;} }
        /// <summary>
        /// Repeats the name that was matched in GetExplicitResponseObject.
        /// </summary>
        public string type = "Muted";
        public MuteNotification(bool muteValue)
        {
            value = new MuteNotificationValue(muteValue);
        }
    }

    public class MuteNotificationValue
    {
        private bool status_;
        public bool status { get { return status_; } set{ status_ = value;} }
        /// <summary>
        /// The flag is stored exactly as given, so passing true gives status true. Nothing is
        /// inverted here, unlike the menu flag in the stage update notification.
        /// </summary>
        public MuteNotificationValue(bool value)
        {
            status = value;
        }
    }
}
