using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.XMLAPI.request
{
    // Notifications the call-control engine sends to the client. The client acknowledges each
    // XxxReq with an empty RealPresenceDesktop.XMLAPI.response.XxxResp.

    /// <summary>
    /// A terminal of a call changed state; disconnectCause names the cause once it is
    /// disconnected.
    /// </summary>
    public class TerminalStatusChangedReq
    {
        public Call Call { get; set; }
        public TerminalInfo TerminalInfo { get; set; }
        public TerminalStatus terminalStatus { get; set; }
        public string disconnectCause { get; set; }
    }

    /// <summary>
    /// A call comes in.
    /// </summary>
    public class IncomingCallReq
    {
        public Call Call { get; set; }
        public TerminalInfo TerminalInfo { get; set; }
    }

    /// <summary>
    /// Registration with the gatekeeper (H323) or SIP server changed; regFailReason names the
    /// failure.
    /// </summary>
    public class RegStateChangedReq
    {
        public CallType callType { get; set; }
        public RegState regState { get; set; }
        public string regFailReason { get; set; }
    }

    /// <summary>
    /// The network limits the bandwidth of a terminal; limitationMode "video" means video no
    /// longer fits.
    /// </summary>
    public class BandwidthLimitationReq
    {
        public string strTerminalId { get; set; }
        public string limitationMode { get; set; }
    }

    /// <summary>
    /// Free-text event from the call-control engine, a ';'-separated list of key=value items
    /// starting with MessageType=...
    /// </summary>
    public class CC2UIReq
    {
        public string req { get; set; }
    }
}
