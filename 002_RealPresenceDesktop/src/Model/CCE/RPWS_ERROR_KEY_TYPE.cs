namespace RealPresenceDesktop.Model.CCE
{
    /// <summary>
    /// Error keys sent by the page in errorKey fields. The member names are the key strings
    /// themselves, because RpwsUtils.GetErrorKeyType parses the key with Enum.TryParse.
    /// </summary>
    public enum RPWS_ERROR_KEY_TYPE
    {
        /// <summary>
        /// 0, the value a failed TryParse leaves, so an unknown key reads as UNKNOWN.
        /// </summary>
        UNKNOWN = 0,
        MEA_ERROR_INVALID_MEETING,
        MEA_ERROR_INVALID_MEETING_PIN,
        MEA_ERROR_MISSING_MEETING_PIN,
        MEA_ERROR_RECOVERABLE,
        MEA_ERROR_SSO_AUTHENTICATION_FAILED,
        MEA_STATUS_EP_ALREADY_IN_ANOTHER_CALL,
    }
}
