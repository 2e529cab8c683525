using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// Result block the services attach to an answer: the HTTP status of the call the page made,
    /// and on failure the error key and its text. Every member is optional; an absent httpStatus
    /// reads as 0.
    /// </summary>
    [DataContract]
    public class CommonResponse
    {
        private int _httpStatus;
        private string _errorKey;
        private string _errorDescription;

        [DataMember(IsRequired = false)]
        public int httpStatus
        {
            get { return _httpStatus; }
            set { _httpStatus = value; }
        }

        [DataMember(IsRequired = false)]
        public string errorKey
        {
            get { return _errorKey; }
            set { _errorKey = value; }
        }

        [DataMember(IsRequired = false)]
        public string errorDescription
        {
            get { return _errorDescription; }
            set { _errorDescription = value; }
        }

        /// <summary>
        /// True for HTTP status 200 only.
        /// </summary>
        public bool IsOK()
        {
            return httpStatus == 200;
        }

        /// <summary>
        /// UNKNOWN when errorKey is absent or not a known key.
        /// </summary>
        public RPWS_ERROR_KEY_TYPE GetErrorKeyType()
        {
            return RpwsUtils.GetErrorKeyType(errorKey);
        }
    }
}
