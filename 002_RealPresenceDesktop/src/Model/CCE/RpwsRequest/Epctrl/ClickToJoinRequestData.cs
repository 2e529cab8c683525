using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest.Epctrl
{
    /// <summary>
    /// Makes the room system dial the meeting itself. The serializer writes members in name
    /// order, so meetingPin is the last field, as the pin masking in the request logs expects.
    /// </summary>
    [DataContract]
    public class ClickToJoinRequestData
    {
        [DataMember(IsRequired = true)]
        public CommonCceUserInfo commonCceUserInfo
        {
            get; set;
        }

        [DataMember(IsRequired = true)]
        public string dialString
        {
            get; set;
        }

        /// <summary>
        /// Left out of the request when no pin was given.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string meetingPin
        {
            get; set;
        }

        public ClickToJoinRequestData(string userID, string dialString, string meetingPin)
        {
            commonCceUserInfo = new CommonCceUserInfo(userID);
            this.dialString = dialString;
            this.meetingPin = string.IsNullOrEmpty(meetingPin) ? null : meetingPin;
        }
    }
}
