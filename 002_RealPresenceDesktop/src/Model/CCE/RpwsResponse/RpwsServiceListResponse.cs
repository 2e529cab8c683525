/*
 * Models the ServiceListResponse event: an optional value holding an error text and a list of
 * services, each with a name and its versions. IsServiceExist scans that list by name. IsOK and
 * GetError treat a null or empty error as success; otherwise GetError builds a message that embeds
 * the error text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse
{
    /// <summary>
    /// Event for source "dratavia", event "ServiceListResponse". value is optional but is
    /// dereferenced by IsOK and IsServiceExist.
    /// </summary>
    [DataContract]
    public class RpwsServiceListResponse : IResponse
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
        private ServiceListResponseValue m_value;
        [DataMember(IsRequired = false)]
        public ServiceListResponseValue value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// Scans the list in order and stops at the first case-insensitive name match, so "EPCTRL"
        /// finds a service named "epctrl"; an empty list yields false. value, value.services and
        /// each entry's service name must be non-null, since none of them is checked before use.
        /// </summary>
        public bool IsServiceExist(string serviceName)
        {
            bool serviceExisted = false;
            foreach (var service in value.services)
            {
                if (service.service.Equals(serviceName, StringComparison.InvariantCultureIgnoreCase))
                {
                    serviceExisted = true;
                    break;
                }
            }
            return serviceExisted;
        }

        public bool IsOK()
        {
            bool isOk = false;
            if (String.IsNullOrEmpty(value.error))
            {
                isOk = true;
            }
            return isOk;
        }

        public string GetError()
        {
            if (IsOK())
            {
                return String.Empty;
            }
            // For example, error "timeout" gives "rpws.ServiceListRequest() failed. reason:
            // timeout".
            return String.Format("rpws.ServiceListRequest() failed. reason: {0}", value.error);
        }
    }

    public class ServiceListResponseValue
    {
        private string m_error;
        [DataMember(IsRequired = false)]
        public string error
        {
            get { return m_error; }
            set { m_error = value; }
        }
        private List<RpwsService> m_services;
        [DataMember(IsRequired = false)]
        public List<RpwsService> services
        {
            get { return m_services; }
            set { m_services = value; }
        }
    }

    /// <summary>
    /// Carries no contract attributes, so the JSON serializer maps its public properties, service
    /// and versions, by name.
    /// </summary>
    public class RpwsService
    {
        private string m_service;
        public string service
        {
            get { return m_service; }
            set { m_service = value; }
        }
        private List<string> m_versions;
        public List<string> versions
        {
            get { return m_versions; }
            set { m_versions = value; }
        }
    }
}
