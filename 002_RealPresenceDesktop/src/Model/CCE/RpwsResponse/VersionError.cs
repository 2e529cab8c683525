/*
 * Data contract for a version error's status, reason and operational flag, where every member may
 * be absent.
 */
using System.Runtime.Serialization;
namespace RealPresenceDesktop.Model.CCE.RpwsResponse
{
    [DataContract]
    class VersionError
    {
        [DataMember(IsRequired = false)]
        public string status { get; set; }

        [DataMember(IsRequired = false)]
        public string reason { get; set; }

        /// <summary>
        /// An absent value reads as false, indistinguishable from an explicit false.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool isOperational { get; set; }
    }
}
