using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest.MeetingCollab
{
    /// <summary>
    /// Joins the meeting service's session of a meeting. The serializer writes members in name
    /// order, so meetingPin is the last field, as the pin masking in the request logs expects.
    /// </summary>
    [DataContract]
    public class MeetingCollabJoinRequestData
    {
        [DataMember(IsRequired = true)]
        public string meetingID
        {
            get; set;
        }

        /// <summary>
        /// Left out of the request while null.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string meetingPin
        {
            get; set;
        }
    }
}
