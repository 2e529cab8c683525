using System;
using System.Linq;
using System.Runtime.Serialization;
using RealPresenceDesktop.Model.CCE.RpwsResponse.Auth;
using RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl;
using RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse
{
    /// <summary>
    /// This class contains the common property, which the response sent from rpws has. 
    /// It need to support the response as below: 
    /// 
    /// {
    ///    "source": "dratavia", 
    ///    "event": "init", 
    ///    "value": 
    ///    {
    ///       "init": true
    ///    }
    /// }
    /// 
    /// </summary>
    [DataContract]
    public class RpwsRootResponse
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
        /// Typed as Object so any payload shape passes this first parse. Its content is not used
        /// for dispatch.
        /// </summary>
        private Object m_value;
        [DataMember(IsRequired = true)]
        public Object value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// Returns null when the source and event pair is not in the table.
        /// </summary>
        public Type GetResponseType()
        {
            return RpwsUtils.GetResponseType(source, @event);
        }
    }
}
