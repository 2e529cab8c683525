using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest.Epctrl
{
    /// <summary>
    /// Releases the room system the user is connected to.
    /// </summary>
    [DataContract]
    public class DisconnectRequestData
    {
        [DataMember(IsRequired = true)]
        public CommonCceUserInfo commonCceUserInfo
        {
            get; set;
        }

        public DisconnectRequestData(string userID)
        {
            commonCceUserInfo = new CommonCceUserInfo(userID);
        }
    }
}
