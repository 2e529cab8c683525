using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// Event for source "epctrl", event "StatusResponse": the room system's full status, answering
    /// a status request. Each entry in value.responses is one status.
    /// </summary>
    [DataContract]
    public class StatusResponse : IResponse
    {
        private string _source;
        private string _event;
        private StatusResponseValue _value;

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
        public StatusResponseValue value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// True when the answer carries a status list. A single failed status is skipped by
        /// BasicStatusResponse.GetExplicitResponseObject and does not fail the whole answer.
        /// </summary>
        public bool IsOK()
        {
            return value != null && value.responses != null;
        }

        public string GetError()
        {
            if (IsOK())
            {
                return String.Empty;
            }
            return "No response";
        }
    }

    [DataContract]
    public class StatusResponseValue
    {
        private List<BasicStatusResponse> _responses;

        [DataMember(IsRequired = false)]
        public List<BasicStatusResponse> responses
        {
            get { return _responses; }
            set { _responses = value; }
        }
    }
}
