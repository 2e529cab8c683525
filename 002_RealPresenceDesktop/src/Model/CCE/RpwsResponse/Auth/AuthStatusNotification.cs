/*
 * Holds an authentication status notification as a data contract with a required source and event
 * and an optional value. Its IResponse checks report every such message as successful, with no
 * error text.
 */
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Auth
{
    [DataContract]
    public class AuthStatusNotification : IResponse
    {
        private string _source;
        private string _event;
        private AuthStatusNotificationValue _value;

        [DataMember(IsRequired = true)]
        public string source
        {
            get { return _source; }
            set { _source = value; }
        }

        [DataMember(IsRequired = true)]
        public string @event
        {
            get { return _event; }
            set { _event = value; }
        }

        [DataMember(IsRequired = false)]
        public AuthStatusNotificationValue value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Returns true unconditionally, so callers that branch on IsOK never take the failure path
        /// for this message.
        /// </summary>
        public bool IsOK()
        {
            return true;
        }

        public string GetError()
        {
            return string.Empty;
        }
    }
}
