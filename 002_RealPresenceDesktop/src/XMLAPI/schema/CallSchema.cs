namespace RealPresenceDesktop.XMLAPI.schema
{
    /// <summary>
    /// Signalling protocol of a call or of a call server registration. RPCS_CT_MULTIWAY dials a
    /// cloud meeting given as "ip##meetingId##passcode".
    /// </summary>
    public enum CallType
    {
        H323,
        SIP,
        RPCS_CT_MULTIWAY
    }

    /// <summary>
    /// Kind of the address handed to the call engine; for SIP every address that is not an IP
    /// address is a TELEPHONE_NUMBER.
    /// </summary>
    public enum AddressType
    {
        IP_ADDRESS,
        TELEPHONE_NUMBER,
        E_164_NUMBER,
        H323_URL,
        H323_ID
    }

    /// <summary>
    /// Media mode requested for a call.
    /// </summary>
    public enum CallMode
    {
        h320,
        h323,
        audioOnly
    }

    /// <summary>
    /// Protocol stack the call engine starts.
    /// </summary>
    public enum RegType
    {
        H323,
        SIP
    }

    /// <summary>
    /// Registration state of the client with a gatekeeper or SIP server.
    /// </summary>
    public enum RegState
    {
        unreged,
        regTo,
        unregistered
    }

    /// <summary>
    /// State of one terminal (the far end) of a call. TSClosed follows TSDisconnected once the
    /// call is over.
    /// </summary>
    public enum TerminalStatus
    {
        TSRinging,
        TSConnected,
        TSRemoteContentSrcChanged,
        TSDisconnected,
        TSClosed
    }

    /// <summary>
    /// Outcome of placing a call; callers pass it on as its name.
    /// </summary>
    public enum DialTerminalResult
    {
        OK,
        FAILED,
        ILLEGAL_ADDRESS_INFO
    }

    /// <summary>
    /// A call as the call engine knows it.
    /// </summary>
    public class Call
    {
        public string callId { get; set; }
    }

    /// <summary>
    /// The far end of a call: its terminal id, the call's type and rate, and the remote addresses.
    /// </summary>
    public class TerminalInfo
    {
        public string terminalId { get; set; }
        public CallType callType { get; set; }
        public int callRate { get; set; }
        public bool isEarlyMedia { get; set; }
        public string srcDisplayName { get; set; }
        public string e164Number { get; set; }
        public string h323Alias { get; set; }
        public string ipAddress { get; set; }
        public string sipAddress { get; set; }
    }

    /// <summary>
    /// Security parameters of an answered call.
    /// </summary>
    public class AnswerParam
    {
        public string authToken { get; set; }
        public string cryptoSuiteType { get; set; }
        public string SrtpKey { get; set; }
        public bool SutLiteEnable { get; set; }
    }
}
