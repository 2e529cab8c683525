/*
 * Builds the auth request body that turns single sign-on on: SsoInfoData's default constructor
 * wraps an SsoInfo with enabled set to true and type "SPNEGO", and both members are marked
 * required for data contract serialization.
 */
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest.Auth
{
    [DataContract]
    public class SsoInfoData
    {
        [DataMember(IsRequired = true)]
        public SsoInfo ssoInfo
        {
            get; set;
        }

        public SsoInfoData()
        {
            ssoInfo = new SsoInfo(true, "SPNEGO");
        }
    }

    [DataContract]
    public class SsoInfo
    {
        [DataMember(IsRequired = true)]
        public bool enabled
        {
            get; set;
        }

        [DataMember(IsRequired = true)]
        public string type
        {
            get; set;
        }

        public SsoInfo(bool bEnable, string strType)
        {
            enabled = bEnable;
            type = strType;
        }
    }
}
