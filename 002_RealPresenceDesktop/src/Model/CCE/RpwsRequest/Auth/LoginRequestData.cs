using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest.Auth
{
    /// <summary>
    /// Login with user name and password. Without a password the SSO form, SsoInfoData, is sent
    /// instead.
    /// </summary>
    [DataContract]
    public class LoginRequestData
    {
        [DataMember(IsRequired = true)]
        public string username
        {
            get; set;
        }

        [DataMember(IsRequired = true)]
        public string password
        {
            get; set;
        }
    }
}
