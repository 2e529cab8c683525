using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// Event for source "epctrl", event "StatusChangeIndication": statuses the room system pushes
    /// when they change (volume, mute, call, inactivity). It is an indication, so it never reports
    /// failure.
    /// </summary>
    [DataContract]
    public class StatusChangeIndication : IResponse
    {
        private string _source;
        private string _event;
        private StatusChangeIndicationValue _value;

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
        public StatusChangeIndicationValue value
        {
            get { return _value; }
            set { _value = value; }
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
    public class StatusChangeIndicationValue
    {
        private List<StatusChangeIndicationResponse> _responses;

        /// <summary>
        /// Required, since every reader walks the list without a null check.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<StatusChangeIndicationResponse> responses
        {
            get { return _responses; }
            set { _responses = value; }
        }
    }

    /// <summary>
    /// One changed status; it has the shape of every status entry.
    /// </summary>
    [DataContract]
    public class StatusChangeIndicationResponse : BasicStatusResponse
    {
    }
}
