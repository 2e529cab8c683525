/*
 * Builds a notification tagged "Privileges" that reports five permission flags at once: recording
 * control, dialing, hanging up, ending the meeting and sharing content. The outer constructor
 * passes its five booleans straight through to the value object, which copies each into the
 * property of matching meaning.
 */
namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    public class PrivilegesNotification
    {
        private PrivilegesNotificationValue value_;
        public PrivilegesNotificationValue value { get { return value_; } set{ value_ = value;} }
        public string type = "Privileges";
        public PrivilegesNotification(bool isCanRecoding, bool isCanDial, bool isCanHangp, bool isCanEndMeeting, bool isCanShareContent)
        {
            value = new PrivilegesNotificationValue(isCanRecoding, isCanDial, isCanHangp, isCanEndMeeting, isCanShareContent);
        }
            
    }

    public class PrivilegesNotificationValue
    {
        private bool RecordingCtrl_;
        public bool RecordingCtrl { get { return RecordingCtrl_; } set {RecordingCtrl_ = value;}}

        private bool RoomCtrlDial_;
        public bool RoomCtrlDial { get { return RoomCtrlDial_; } set{ RoomCtrlDial_ = value;} }

        private bool RoomCtrlHangup_;
        public bool RoomCtrlHangup { get { return RoomCtrlHangup_; } set{ RoomCtrlHangup_ = value;} }

        private bool EndMeeting_;
        public bool EndMeeting { get { return EndMeeting_; } set{ EndMeeting_ = value;} }

        private bool ShareContent_;
        public bool ShareContent { get { return ShareContent_; } set{ ShareContent_ = value;} }

        /// <summary>
        /// All five parameters are bool and matched only by position, so a call that swaps two
        /// arguments still compiles but reports the wrong permissions. The order is recording,
        /// dial, hang-up, end meeting, then share content.
        /// </summary>
        public PrivilegesNotificationValue(bool isCanRecoding, bool isCanDial, bool isCanHangp, bool isCanEndMeeting, bool isCanShareContent)
        {
            RecordingCtrl = isCanRecoding;
            RoomCtrlDial = isCanDial;
            RoomCtrlHangup = isCanHangp;
            EndMeeting = isCanEndMeeting;
            ShareContent = isCanShareContent;           
        }
    }
}
