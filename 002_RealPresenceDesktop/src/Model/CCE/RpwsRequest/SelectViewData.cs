/*
 * Two data contract request bodies. SelectViewData defaults to the "main" view with roster and
 * content both on; ServiceObject pairs a service name with its version list, keeping the caller's
 * list reference rather than copying it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest
{
    [DataContract]
    public class SelectViewData
    {
        [DataMember(IsRequired = true)]
        public string type
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public bool roster
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public bool content
        {
            get;
            set;
        }

        public SelectViewData()
        {
            // All three are required members, so these defaults are what gets sent unless a caller
            // changes them after construction.
            type = "main";
            roster = true;
            content = true;
        }
    }

    [DataContract]
    public class ServiceObject
    {
        [DataMember(IsRequired = true)]
        public string service
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public List<string> versions
        {
            get;
            set;
        }
        public ServiceObject(string serviceName, List<string> versionList)
        {
            service = serviceName;
            versions = versionList;
        }
    }
}
