using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest.Epctrl
{
    /// <summary>
    /// Connects the signed-in user to the room system found at the paired location.
    /// </summary>
    [DataContract]
    public class ConnectRequestData
    {
        [DataMember(IsRequired = true)]
        public int epId
        {
            get; set;
        }
    }
}
