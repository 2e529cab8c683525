/*
 * Models an error message whose value nests an ErrorInfo with a required key and an optional
 * description. GetError returns that description. The key is translated into an
 * RPWS_ERROR_KEY_TYPE by RpwsUtils.GetErrorKeyType, either through the message or directly on
 * ErrorInfo.
 */
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    [DataContract]
    public class Error : IResponse
    {
        
        private string _source;
        private string _event;
        private ErrorValue _value;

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
        public ErrorValue value
        {
            get { return _value; }
            set { _value = value; }
        }


        /// <summary>
        /// Returns true even though the message reports an error, so callers must inspect GetError
        /// or GetErrorKeyType, not IsOK, to detect the failure.
        /// </summary>
        public bool IsOK()
        {
            return true;
        }

        /// <summary>
        /// Yields an empty string when value.error is null. Otherwise it returns the description,
        /// which may itself be null because it is optional.
        /// </summary>
        public string GetError()
        {
            if(value.error != null)
            return value.error.errorDescription;
            else
                return string.Empty;
        }

        /// <summary>
        /// Falls back to UNKNOWN when value is null; otherwise the result is whatever RpwsUtils
        /// maps the error key to.
        /// </summary>
        public RPWS_ERROR_KEY_TYPE GetErrorKeyType()
        {
            RPWS_ERROR_KEY_TYPE ret = RPWS_ERROR_KEY_TYPE.UNKNOWN;
           
            if(value != null)
            {
                ret = RpwsUtils.GetErrorKeyType(value.error.errorKey);
            }

            return ret;
        }


    }

    public class ErrorValue
    {
        private ErrorInfo _errorInfo;

        [DataMember(IsRequired = true)]
        public ErrorInfo error
        {
            get { return _errorInfo; }
            set { _errorInfo = value; }
        }
    }

    [DataContract]
    public class ErrorInfo
    {
        private string _errorKey;
        private string _description;

        [DataMember(IsRequired = true)]
        public string errorKey
        {
            get { return _errorKey; }
            set { _errorKey = value; }
        }

        [DataMember(IsRequired = false)]
        public string errorDescription
        {
            get { return _description; }
            set { _description = value; }
        }

        public RPWS_ERROR_KEY_TYPE GetErrorKeyType()
        {
            return RpwsUtils.GetErrorKeyType(errorKey);
        }
    }
}
