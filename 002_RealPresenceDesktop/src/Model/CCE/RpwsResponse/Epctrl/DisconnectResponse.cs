using System;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// Event for source "epctrl", event "DisconnectResponse": the answer to releasing the paired
    /// room system.
    /// </summary>
    [DataContract]
    public class DisconnectResponse : IResponse
    {
        private string _source;
        private string _event;
        private CommonResponseValue _value;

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

        /// <summary>
        /// Optional: a disconnect answer may come without a value, which counts as success.
        /// </summary>
        [DataMember(IsRequired = false)]
        public CommonResponseValue value
        {
            get { return _value; }
            set { _value = value; }
        }

        public bool IsOK()
        {
            return value == null || value.commonResponse == null || value.commonResponse.IsOK();
        }

        public string GetError()
        {
            if (IsOK())
            {
                return String.Empty;
            }
            return value.commonResponse.errorDescription;
        }
    }

    /// <summary>
    /// A value that holds only the result block.
    /// </summary>
    [DataContract]
    public class CommonResponseValue
    {
        private CommonResponse _commonResponse;

        [DataMember(IsRequired = false)]
        public CommonResponse commonResponse
        {
            get { return _commonResponse; }
            set { _commonResponse = value; }
        }
    }
}
