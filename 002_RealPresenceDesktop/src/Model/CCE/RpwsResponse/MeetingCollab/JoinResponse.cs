/*
 * Models the meetingCollab.JoinResponse event, with a required value holding optional meeting
 * details: an error, organizer identity, description, agenda, scheduled times and a list of
 * invitees. Every member of Invitee and JoinResponseValue is optional, so any of them may be null
 * after deserialization and must be checked before use. IsOK and GetError never look at
 * value.error, so a reported error is seen only by reading that field.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    [DataContract]
    public class JoinResponse : IResponse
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
        private JoinResponseValue m_value;
        [DataMember(IsRequired = true)]
        public JoinResponseValue value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public bool IsOK()
        {
            return true;
        }

        /// <summary>
        /// Returns an empty string in every case; any error text must be read from value.error
        /// instead.
        /// </summary>
        public string GetError()
        {
            if (IsOK())
            {
                return String.Empty;
            }
            return String.Empty;
        }
    }

    /// <summary>
    /// One invited person. All four strings are optional, so an entry may carry only a display name
    /// or only an address.
    /// </summary>
    [DataContract]
    public class Invitee
    {
        private String m_username;
        [DataMember(IsRequired = false)]
        public String username
        {
            get { return m_username; }
            set { m_username = value; }
        }
        private String m_userAddress;
        [DataMember(IsRequired = false)]
        public String userAddress
        {
            get { return m_userAddress; }
            set { m_userAddress = value; }
        }
        private String m_domain;
        [DataMember(IsRequired = false)]
        public String domain
        {
            get { return m_domain; }
            set { m_domain = value; }
        }
        private String m_displayName;
        [DataMember(IsRequired = false)]
        public String displayName
        {
            get { return m_displayName; }
            set { m_displayName = value; }
        }
    }

    [DataContract]
    public class JoinResponseValue
    {
        /// <summary>
        /// Not consulted by IsOK or GetError, so callers must test it themselves.
        /// </summary>
        private ErrorInfo m_error;
        [DataMember(IsRequired = false)]
        public ErrorInfo error
        {
            get { return m_error; }
            set { m_error = value; }
        }
        /// <summary>
        /// Typed as Object rather than a fixed type, so callers must check its runtime type before
        /// using it.
        /// </summary>
        private Object m_organizerUserId;
        [DataMember(IsRequired = false)]
        public Object organizerUserId
        {
            get { return m_organizerUserId; }
            set { m_organizerUserId = value; }
        }
        private String m_organizerUserName;
        [DataMember(IsRequired = false)]
        public String organizerUserName
        {
            get { return m_organizerUserName; }
            set { m_organizerUserName = value; }
        }
        private String m_organizerUserEmail;
        [DataMember(IsRequired = false)]
        public String organizerUserEmail
        {
            get { return m_organizerUserEmail; }
            set { m_organizerUserEmail = value; }
        }
        private String m_description;
        [DataMember(IsRequired = false)]
        public String description
        {
            get { return m_description; }
            set { m_description = value; }
        }
        private String m_agenda;
        [DataMember(IsRequired = false)]
        public String agenda
        {
            get { return m_agenda; }
            set { m_agenda = value; }
        }
        /// <summary>
        /// Null when the JSON omits the list; otherwise holds one Invitee per array element, in
        /// arrival order.
        /// </summary>
        private List<Invitee> m_inivitees;
        [DataMember(IsRequired = false)]
        public List<Invitee> invitees
        {
            get { return m_inivitees; }
            set { m_inivitees = value; }
        }
        /// <summary>
        /// Start and end times are kept as raw strings, with no parsing or format check during
        /// deserialization.
        /// </summary>
        private String m_scheduledStartTime;
        [DataMember(IsRequired = false)]
        public String scheduledStartTime
        {
            get { return m_scheduledStartTime; }
            set { m_scheduledStartTime = value; }
        }
        private String m_scheduledEndTime;
        [DataMember(IsRequired = false)]
        public String scheduledEndTime
        {
            get { return m_scheduledEndTime; }
            set { m_scheduledEndTime = value; }
        }

    }
}
