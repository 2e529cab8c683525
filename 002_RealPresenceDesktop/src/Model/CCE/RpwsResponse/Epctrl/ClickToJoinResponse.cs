using System;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// Event for source "epctrl", event "ClickToJoinResponse": the answer to making the room
    /// system dial the meeting itself. On failure the error key in value.commonResponse tells
    /// whether the request may simply be sent again.
    /// </summary>
    [DataContract]
    public class ClickToJoinResponse : IResponse
    {
        private string _source;
        private string _event;
        private CommonResponseValue _value;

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

        [DataMember(IsRequired = true)]
        public CommonResponseValue value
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
            return value.commonResponse.errorDescription;
        }

        /// <summary>
        /// The failure carries MEA_ERROR_RECOVERABLE: the same request may be sent again.
        /// </summary>
        public bool IsRecoverableError()
        {
            return GetErrorKeyType() == RPWS_ERROR_KEY_TYPE.MEA_ERROR_RECOVERABLE;
        }

        /// <summary>
        /// The failure carries MEA_STATUS_EP_ALREADY_IN_ANOTHER_CALL: the room system is busy.
        /// </summary>
        public bool IsAlreadyInAnotherCallError()
        {
            return GetErrorKeyType() == RPWS_ERROR_KEY_TYPE.MEA_STATUS_EP_ALREADY_IN_ANOTHER_CALL;
        }

        private RPWS_ERROR_KEY_TYPE GetErrorKeyType()
        {
            if (value == null || value.commonResponse == null)
            {
                return RPWS_ERROR_KEY_TYPE.UNKNOWN;
            }
            return value.commonResponse.GetErrorKeyType();
        }
    }
}
