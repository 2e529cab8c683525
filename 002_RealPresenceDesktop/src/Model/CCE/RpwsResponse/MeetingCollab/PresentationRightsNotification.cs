/*
 * Builds a notification tagged "PresentationRights" that reports whether a given participant was
 * approved. The constructor forwards both arguments into a value object that holds the participant
 * string and the approval flag.
 */
namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    public class PresentationRightsNotification
    {
        private PresentationRightsNotificationValue value_;
        public PresentationRightsNotificationValue value { get { return value_; } set { value_ = value; } }
        public string type = "PresentationRights";
        public PresentationRightsNotification(string participantValue, bool approvedValue)
        {
            value = new PresentationRightsNotificationValue(participantValue,  approvedValue);
        }
    }

    public class PresentationRightsNotificationValue
    {
        private string participant_;
        public string participant { get { return participant_; } set{ participant_ = value;} }

        private bool approved_;
        public bool approved { get { return approved_; } set{ approved_ = value;} }

        /// <summary>
        /// Both arguments are stored as given, so a null participant stays null.
        /// </summary>
        public PresentationRightsNotificationValue(string participantValue, bool approvedValue)
        {
            participant = participantValue;
            approved = approvedValue;
        }
    }
}
