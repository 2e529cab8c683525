/*
 * Describes a disconnect message that must carry source and event members. It reports success with
 * no error text whatever its content.
 */
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse
{
    [DataContract]
    public class RpwsDisconnected: IResponse
    {
        [DataMember(IsRequired = true)]
        public string source { get; set; } 
        [DataMember(IsRequired = true)]
        public string @event { get; set; } 
        public bool IsOK()
        {
            return true;     
        }
        public string GetError()
        {
            return string.Empty;
        }
    }
}
