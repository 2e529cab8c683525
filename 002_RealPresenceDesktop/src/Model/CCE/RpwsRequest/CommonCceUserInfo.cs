using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest
{
    /// <summary>
    /// Names the signed-in user a request acts for: the userId from the login response.
    /// </summary>
    [DataContract]
    public class CommonCceUserInfo
    {
        [DataMember(IsRequired = true)]
        public string userId
        {
            get; set;
        }

        public CommonCceUserInfo(string userID)
        {
            userId = userID;
        }
    }
}
