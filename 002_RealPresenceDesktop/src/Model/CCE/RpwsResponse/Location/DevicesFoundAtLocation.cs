/*
 * Models a reply listing devices found at locations. The value holds an optional common response
 * status and a list of locations, each with an id, a name and one endpoint record of id, IP, type
 * and name. Success is judged only by that status, so a reply is accepted even when locations is
 * null or empty. GetError reads the description only after IsOK has reported failure.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Location
{
    [DataContract]
    public class DevicesFoundAtLocation : IResponse
    {
        private string _source;
        private string _event;
        private DevicesFoundAtLocationValue _value;

        [DataMember(IsRequired = true)]
        public string source
        {
            get { return _source; }
            set { _source = value; }
        }

        [DataMember(IsRequired = true)]
        public string @event
        {
            get { return _event; }
            set { _event = value; }
        }

        [DataMember(IsRequired = true)]
        public DevicesFoundAtLocationValue value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Defaults to success and turns false only for httpStatus 404. A missing commonResponse or
        /// any other status, such as 500, still counts as OK. value itself must be non-null because
        /// it is read directly.
        /// </summary>
        public bool IsOK()
        {
            bool ret = true;

            if (value.commonResponse != null)
            {
                if (value.commonResponse.httpStatus == 404)
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// GetError reads commonResponse only after IsOK has returned false, which can happen only
        /// when commonResponse is non-null with status 404. The result is that reply's
        /// errorDescription, otherwise an empty string.
        /// </summary>
        public string GetError()
        {
            string ret = string.Empty;

            if (!IsOK())
            {
                ret = value.commonResponse.errorDescription;
            }

            return ret;
        }
    }

    [DataContract]
    public class DevicesFoundAtLocationValue
    {
        /// <summary>
        /// Reuses the common response type from the Epctrl namespace, so status codes have one
        /// shape across both reply kinds.
        /// </summary>
        private Epctrl.CommonResponse _commonResponse;
        private List<Location> _locations;

        [DataMember(IsRequired = false)]
        public Epctrl.CommonResponse commonResponse
        {
            get { return _commonResponse; }
            set { _commonResponse = value; }
        }

        [DataMember(IsRequired = false)]
        public List<Location> locations
        {
            get { return _locations; }
            set { _locations = value; }
        }
    }

    [DataContract]
    public class Location
    {
        private string _locationId;
        private string _locationName;
        /// <summary>
        /// Each location holds at most one endpoint record rather than a list of them.
        /// </summary>
        private EpInfo _epInfo;

        [DataMember(IsRequired = false)]
        public string locationId
        {
            get { return _locationId; }
            set { _locationId = value; }
        }

        [DataMember(IsRequired = false)] 
        public string locationName
        {
            get {return _locationName; }
            set { _locationName= value; }
        }
        
        [DataMember(IsRequired = false)]
        public EpInfo epInfo
        {
            get { return _epInfo; }
            set { _epInfo = value; }
        }
    }

    [DataContract]
    public class EpInfo
    {
        private string _epId;
        private string _epIp;
        private string _epType;
        private string _epName;
        
        [DataMember(IsRequired = false)]
        public string epId
        {
            get { return _epId; }
            set { _epId = value; }
        }

        [DataMember(IsRequired = false)] 
        public string epIp
        {
            get { return _epIp; }
            set { _epIp = value; }
        }

        [DataMember(IsRequired = false)]
        public string epType
        {
            get { return _epType; }
            set { _epType = value; }
        }

        [DataMember(IsRequired = false)]
        public string epName
        {
            get { return _epName; }
            set { _epName = value; }
        }
    }
}
