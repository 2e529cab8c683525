using System.Runtime.Serialization;
namespace RealPresenceDesktop.Model.CCE.RpwsResponse
{
    /// <summary>
    /// Version value returned when checking the CCE version number through RPWS
    /// </summary>
    [DataContract]
    class VersionValue
    {
        /// <summary>
        /// Both members are optional, so an omitted one stays null; names must match the response
        /// keys.
        /// </summary>
        [DataMember(IsRequired = false)]
        public VersionError error { get; set; }
        
        [DataMember(IsRequired = false)]
        public string version { get; set; }
    }
}
