using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// Event for source "epctrl", event "SetResponse": one result per setting sent in a set
    /// request (microphone mute, volume). As with RpwsEpctrlCommandResponse, the first entry
    /// decides success.
    /// </summary>
    [DataContract]
    public class SetResponse : IResponse
    {
        private string _source;
        private string _event;
        private SetResponseValue _value;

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
        public SetResponseValue value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// True only when the first entry has HTTP status 200; no entry gives false.
        /// </summary>
        public bool IsOK()
        {
            bool ret = false;

            if (value != null && value.responses != null && value.responses.Count > 0)
            {
                if (value.responses[0].commonResponse != null && value.responses[0].commonResponse.IsOK())
                {
                    ret = true;
                }
            }

            return ret;
        }

        public string GetError()
        {
            string ret = String.Empty;

            if (!IsOK())
            {
                if (value != null && value.responses != null && value.responses.Count > 0 && value.responses[0].commonResponse != null)
                {
                    ret = value.responses[0].commonResponse.errorDescription;
                }
                else
                {
                    ret = "No response";
                }
            }

            return ret;
        }
    }

    [DataContract]
    public class SetResponseValue
    {
        private List<SetResponseItem> _responses;

        [DataMember(IsRequired = false)]
        public List<SetResponseItem> responses
        {
            get { return _responses; }
            set { _responses = value; }
        }
    }

    /// <summary>
    /// One setting's outcome; setType repeats the setType of the request entry it answers.
    /// </summary>
    [DataContract]
    public class SetResponseItem
    {
        private CommonResponse _commonResponse;
        private string _setType;

        [DataMember(IsRequired = false)]
        public CommonResponse commonResponse
        {
            get { return _commonResponse; }
            set { _commonResponse = value; }
        }

        [DataMember(IsRequired = false)]
        public string setType
        {
            get { return _setType; }
            set { _setType = value; }
        }
    }
}
