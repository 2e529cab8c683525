/*
 * Models the init event, whose required value carries one required boolean. IsOK is true only when
 * value is present and init is true. GetError turns every other case into one fixed failure
 * message.
 */
using System;
using System.Runtime.Serialization;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse
{
    /// <summary>
    /// Event for source "dratavia", event "init". Success means the bridge reported value.init as
    /// true.
    /// </summary>
    [DataContract]
    public class RpwsInitResponse : IResponse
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
        private InitValue m_value;
        [DataMember(IsRequired = true)]
        public InitValue value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public bool IsOK()
        {
            // A null value can occur when the object is built in code rather than deserialized; it
            // counts as failure instead of throwing.
            if (null != value)
            {
                return value.init;
            }
            return false;
        }

        public string GetError()
        {
            if (IsOK())
            {
                return String.Empty;
            }
            return "RPWS initlize failed!";
        }

    }

    [DataContract]
    public class InitValue
    {
        /// <summary>
        /// Required, so JSON without init fails to deserialize instead of quietly defaulting to
        /// false.
        /// </summary>
        private bool m_init;
        [DataMember(IsRequired = true)]
        public bool init
        {
            get { return m_init; }
            set { m_init = value; }
        }
    }
}
