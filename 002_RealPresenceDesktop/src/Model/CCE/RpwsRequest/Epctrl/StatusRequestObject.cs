using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest.Epctrl
{
    /// <summary>
    /// Asks the room system for its full status; the answer is a StatusResponse.
    /// </summary>
    [DataContract]
    public class StatusRequestObject
    {
        [DataMember(IsRequired = true)]
        public CommonCceUserInfo commonCceUserInfo
        {
            get; set;
        }

        public StatusRequestObject(string userID)
        {
            commonCceUserInfo = new CommonCceUserInfo(userID);
        }
    }
}
