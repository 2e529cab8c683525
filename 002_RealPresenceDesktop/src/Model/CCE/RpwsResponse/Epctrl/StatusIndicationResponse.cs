using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// One status of a StatusIndication (volume range, capabilities); it has the shape of every
    /// status entry.
    /// </summary>
    [DataContract]
    public class StatusIndicationResponse : BasicStatusResponse
    {
    }
}
