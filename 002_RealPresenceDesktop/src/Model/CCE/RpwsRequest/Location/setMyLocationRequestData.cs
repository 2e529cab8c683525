/*
 * Data contract request bodies for location calls. LocationInfo serializes a list, but its
 * constructor always fills it with exactly one LocationID built from the given ID, while
 * SetMyLocationRequestData carries a single locationId string directly. Every member is marked
 * required.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest.Location
{
    [DataContract]
    public class LocationInfo
    {
        [DataMember(IsRequired = true)]
        public List<LocationID> locations
        {
            get; set;
        }

        public LocationInfo(string id)
        {
            LocationID item = new LocationID(id);
            locations = new List<LocationID>();
            locations.Add(item);
        }
    }

    [DataContract]
    public class LocationID
    {
        [DataMember(IsRequired = true)]
        public string locationId
        {
            get; set;
        }

        public LocationID(string id)
        {
            this.locationId = id;
        }
    }

    [DataContract]
    public class SetMyLocationRequestData
    {
        [DataMember(IsRequired = true)]
        public string locationId
        {
            get; set;
        }

        public SetMyLocationRequestData(string id)
        {
            locationId = id;
        }
    }
}
