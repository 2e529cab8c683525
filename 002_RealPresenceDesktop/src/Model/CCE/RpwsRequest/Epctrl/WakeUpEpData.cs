/*
 * Request body for waking an endpoint, wrapping the given user ID in a required CommonCceUserInfo
 * member.
 */
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest.Epctrl
{
    [DataContract]
    public class WakeUpEpData
    {
        [DataMember(IsRequired = true)]
        public CommonCceUserInfo commonCceUserInfo
        {
            get; set;
        }
        public WakeUpEpData(string userID)
        {

            commonCceUserInfo = new CommonCceUserInfo(userID);
        }
    }
}
