using System;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// Event for source "epctrl", event "ConnectResponse": the answer to connecting the paired
    /// room system. value.epCtrlExists tells whether the room system can be controlled directly
    /// (click-to-join) or has to be dialed out to by the meeting service.
    /// </summary>
    [DataContract]
    public class ConnectResponse : IResponse
    {
        private string _source;
        private string _event;
        private ConnectResponseValue _value;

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
        public ConnectResponseValue value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// A missing commonResponse counts as success; a present one must carry status 200.
        /// </summary>
        public bool IsOK()
        {
            return value != null && (value.commonResponse == null || value.commonResponse.IsOK());
        }

        public string GetError()
        {
            if (IsOK())
            {
                return String.Empty;
            }
            if (value == null)
            {
                return "No response";
            }
            return value.commonResponse.errorDescription;
        }
    }

    [DataContract]
    public class ConnectResponseValue
    {
        private CommonResponse _commonResponse;
        private bool _epCtrlExists;

        [DataMember(IsRequired = false)]
        public CommonResponse commonResponse
        {
            get { return _commonResponse; }
            set { _commonResponse = value; }
        }

        /// <summary>
        /// Absent reads as false, so the room system is then reached by dial-out.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool epCtrlExists
        {
            get { return _epCtrlExists; }
            set { _epCtrlExists = value; }
        }
    }
}
