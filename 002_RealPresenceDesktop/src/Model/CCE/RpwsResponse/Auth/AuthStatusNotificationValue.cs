using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Auth
{
    /// <summary>
    /// Payload of AuthStatusNotification: the login status the server reports and the user it
    /// concerns. Both are optional.
    /// </summary>
    [DataContract]
    public class AuthStatusNotificationValue
    {
        private string _status;
        private string _userId;

        [DataMember(IsRequired = false)]
        public string status
        {
            get { return _status; }
            set { _status = value; }
        }

        [DataMember(IsRequired = false)]
        public string userId
        {
            get { return _userId; }
            set { _userId = value; }
        }
    }
}
