/*
 * Models the version event, whose required value is a VersionValue whose error object carries a
 * status and a reason. IsOK treats any non-null error as failure, even one whose fields are empty.
 * GetError then formats both fields into one message.
 */
using RealPresenceDesktop.Utilities;
using System;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse
{
    /// <summary>
    /// Event for source "dratavia", event "version". Any error object present means failure.
    /// </summary>
    [DataContract]
    class RpwsVersionResponse : IResponse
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
        private VersionValue m_value;
        [DataMember(IsRequired = true)]
        public VersionValue value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public bool IsOK()
        {
            // value must be non-null here. Only value.error is tested, so a present value with no
            // error counts as success.
            if (null != value.error)
            {
                return false;
            }
            return true;
        }

        public string GetError()
        {
            if (IsOK())
            {
                return String.Empty;
            }
            return String.Format("rpws.getVersion() failed. status code: {0}, reason: {1}", value.error.status, value.error.reason);
        }
    }
}
