/*
 * Maps an Epctrl command reply whose value carries a list of per-command responses, and judges the
 * whole reply by the first entry's common response status. IsOK treats HTTP 200 as success, and
 * EpNotInCall singles out 409. GetError derives its text from IsOK, so all three read the same
 * first element.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    [DataContract]
    public class RpwsEpctrlCommandResponse : IResponse
    {
        private string _source;
        private string _event;
        private CommandResponseValue _value;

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
        public CommandResponseValue value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Only responses[0] is inspected, and later entries never affect the result. A null or
        /// empty list, or a first entry without commonResponse, yields false.
        /// </summary>
        public bool IsOK()
        {
            bool ret = false;

            if (value.responses != null && value.responses.Count > 0)
            {
                if (value.responses[0].commonResponse != null && value.responses[0].commonResponse.httpStatus == 200)
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Runs the same first-entry check as IsOK but for status 409. For example, a reply whose
        /// first commonResponse has httpStatus 409 gives IsOK false and EpNotInCall true.
        /// </summary>
        public bool EpNotInCall()
        {
            bool ret = false;

            if (value.responses != null && value.responses.Count > 0)
            {
                if (value.responses[0].commonResponse != null && value.responses[0].commonResponse.httpStatus == 409)
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns an empty string on success. On failure it returns the first entry's
        /// errorDescription, which is null when that entry has no commonResponse. It returns "No
        /// response" when the list is null or empty.
        /// </summary>
        public string GetError()
        {
            string ret = string.Empty;

            if (!IsOK())
            {
                if (value.responses != null && value.responses.Count > 0)
                {
                    ret = value.responses[0].commonResponse != null ? value.responses[0].commonResponse.errorDescription : null;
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
    public class CommandResponseValue
    {
        private List<CommandResponse> _responses;

        [DataMember(IsRequired = false)]
        public List<CommandResponse> responses
        {
            get { return _responses; }
            set { _responses = value; }
        }
    }

    [DataContract]
    public class CommandResponse
    {
        private CommonResponse _commonResponse;
        private string _commandType;

        [DataMember(IsRequired = false)]
        public CommonResponse commonResponse
        {
            get { return _commonResponse; }
            set { _commonResponse = value; }
        }

        [DataMember(IsRequired = false)]
        public string commandType
        {
            get { return _commandType; }
            set { _commandType = value; }
        }
    }
}
