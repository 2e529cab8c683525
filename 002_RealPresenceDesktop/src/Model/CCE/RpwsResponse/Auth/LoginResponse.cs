/*
 * Holds a deserialized login answer: source, event and a value whose commonResponse and userId are
 * both optional. IsOK and GetError judge it, GetError giving an empty string on success and a
 * readable reason otherwise.
 */
using System;
using System.Runtime.Serialization;
using RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Auth
{
    /// <summary>
    /// Event for source "auth", event "LoginResponse": the answer to a login. On success
    /// value.userId names the signed-in user, which later endpoint-control requests carry.
    /// </summary>
    [DataContract]
    public class LoginResponse : IResponse
    {
        private string _source;
        private string _event;
        private LoginResponseValue _value;

        /// <summary>
        /// All three members are required, so the DataContract serializer rejects a message that
        /// lacks any of them.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string source
        {
            get { return _source; }
            set { _source = value; }
        }

        /// <summary>
        /// Named with @ because event is a C# keyword; the data member name stays event.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string @event
        {
            get { return _event; }
            set { _event = value; }
        }

        [DataMember(IsRequired = true)]
        public LoginResponseValue value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// A missing commonResponse counts as success; a present one must carry status 200.
        /// </summary>
        public bool IsOK()
        {
            return value != null && (value.commonResponse == null || value.commonResponse.IsOK());
        }

        public string GetError()
        {
            if (IsOK())
            {
                return String.Empty;
            }
            if (value == null)
            {
                return "No response";
            }
            // Past IsOK with a non-null value, commonResponse is present and failed, so it is read
            // without a null check; e.g. httpStatus 401 and reason x give "auth.Login() failed.
            // status code: 401, reason: x".
            return String.Format("auth.Login() failed. status code: {0}, reason: {1}", value.commonResponse.httpStatus, value.commonResponse.errorDescription);
        }
    }

    [DataContract]
    public class LoginResponseValue
    {
        private CommonResponse _commonResponse;
        private string _userId;

        /// <summary>
        /// Null here means the login counts as successful, as IsOK shows.
        /// </summary>
        [DataMember(IsRequired = false)]
        public CommonResponse commonResponse
        {
            get { return _commonResponse; }
            set { _commonResponse = value; }
        }

        [DataMember(IsRequired = false)]
        public string userId
        {
            get { return _userId; }
            set { _userId = value; }
        }
    }
}
