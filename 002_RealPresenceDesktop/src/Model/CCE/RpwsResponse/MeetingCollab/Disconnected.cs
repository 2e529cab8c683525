/*
 * Models the meetingCollab.Disconnected event, where both the value object and its reason are
 * optional in the contract. GetDisconnecReason turns the missing cases into an empty string, so
 * callers can read a reason without null checks. IsOK and GetError always report success.
 */
using System;
using System.Runtime.Serialization;


namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    [DataContract]
    public class Disconnected : IResponse
    {
        private String m_source;
        [DataMember(IsRequired = true)]
        public String source
        {
            get { return m_source; }
            set { m_source = value; }
        }
        private String m_event;
        [DataMember(IsRequired = true)]
        public String @event
        {
            get { return m_event; }
            set { m_event = value; }
        }
        private DisconnectedResponseValue m_value;
        [DataMember(IsRequired = false)]
        public DisconnectedResponseValue value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public bool IsOK()
        {
            return true;
        }

        public string GetError()
        {
            return String.Empty;
        }

        public string GetDisconnecReason()
        {
            // Returns an empty string when value is absent, or when value is present but reason is
            // null. An empty reason passes through unchanged, and {"reason":"timeout"} yields
            // timeout.
            if (null != value && null != value.reason)
            {
                return value.reason;
            }
            return String.Empty;
        }
    }


    [DataContract]
    public class DisconnectedResponseValue
    {
        private String m_reason;
        [DataMember(IsRequired = false)]
        public String reason
        {
            get { return m_reason; }
            set { m_reason = value; }
        }
    }
}
