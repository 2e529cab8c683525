/*
 * Models the epctrl.StatusIndication event from RPWS: a source, an event name and a value holding
 * a list of StatusIndicationResponse entries. IsOK always returns true and GetError always returns
 * an empty string, so callers read the payload from value.responses directly.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    [DataContract]
    public class StatusIndication : IResponse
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
        /// <summary>
        /// Required by the contract, so deserialization throws if the JSON lacks value; the
        /// responses list inside it is required in the same way.
        /// </summary>
        private StatusIndicationResponseValue m_value;
        [DataMember(IsRequired = true)]
        public StatusIndicationResponseValue value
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
    }

    [DataContract]
    public class StatusIndicationResponseValue
    {
        private List<StatusIndicationResponse> m_responses;
        [DataMember(IsRequired = true)]
        public List<StatusIndicationResponse> responses
        {
            get { return m_responses; }
            set { m_responses = value; }
        }
    }
}
