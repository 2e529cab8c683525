/*
 * Describes a service version message whose source, event and value members are required, with the
 * value holding optional service, version and status members. Like the disconnect message, it
 * always reports success and an empty error.
 */
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse
{
    [DataContract]
    public class ServiceVersionResponse : IResponse
    {
        [DataMember(IsRequired = true)]
        public string source { get; set; } 
        [DataMember(IsRequired = true)]
        public string @event { get; set; }  
        [DataMember(IsRequired = true)]
        public ServiceVersionValue value { get; set; }

        public bool IsOK()
        {
            return true;     
        }
        public string GetError()
        {
            return string.Empty;
        }
    }

    [DataContract]
    public class ServiceVersionValue
    {
        [DataMember(IsRequired = false)]
        public string service { get; set; } 
        [DataMember(IsRequired = false)]
        public string version { get; set; } 
        /// <summary>
        /// When status is missing, it keeps the bool default of false.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool status { get; set; } 
    }
}
