using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest.Auth
{
    /// <summary>
    /// Login of the web client started from a call command: the endpoint key and its signature
    /// taken from the command, and whether the web session is handed over to this client.
    /// </summary>
    [DataContract]
    public class RPWSLoginRequestData
    {
        [DataMember(IsRequired = true)]
        public string EndpointKey
        {
            get; set;
        }

        [DataMember(IsRequired = true)]
        public bool TransferSession
        {
            get; set;
        }

        [DataMember(IsRequired = true)]
        public string EndpointSignature
        {
            get; set;
        }
    }
}
