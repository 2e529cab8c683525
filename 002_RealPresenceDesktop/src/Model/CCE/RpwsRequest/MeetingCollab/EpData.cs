/*
 * Request body that identifies an endpoint by a single required epId string.
 */
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest.MeetingCollab
{
    [DataContract]
    public class EpData
    {
        [DataMember(IsRequired = true)]
        public string epId
        {
            get;
            set;
        }

        public EpData(string id)
        {
            this.epId = id;
        }
    }
}
