using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.XMLAPI.request
{
    // Requests the client sends to the call-control engine. Each XxxReq is answered by
    // RealPresenceDesktop.XMLAPI.response.XxxResp.

    /// <summary>
    /// Creates a call; the answer carries its id.
    /// </summary>
    public class CreateCallReq
    {
    }

    /// <summary>
    /// Dials a terminal in a created call; the answer carries the terminal id.
    /// </summary>
    public class DialTerminalReq
    {
        public string callId { get; set; }
        public string address { get; set; }
        public AddressType addressType { get; set; }
        public CallType callType { get; set; }
        public int rate { get; set; }
        public CallMode callMode { get; set; }
    }

    /// <summary>
    /// Answers an incoming call.
    /// </summary>
    public class AnswerTerminalReq
    {
        public AnswerTerminalReq()
        {
            AnswerParam = new AnswerParam();
        }

        public string callId { get; set; }
        public string terminalId { get; set; }
        public CallMode callMode { get; set; }
        public AnswerParam AnswerParam { get; set; }
    }

    /// <summary>
    /// Hangs up one terminal of a call.
    /// </summary>
    public class HangUpTerminalReq
    {
        public string callId { get; set; }
        public string terminalId { get; set; }
    }

    /// <summary>
    /// Releases a call.
    /// </summary>
    public class CallOverReq
    {
        public string callId { get; set; }
    }

    /// <summary>
    /// Changes the media mode of a terminal in a call, for example to audio only.
    /// </summary>
    public class ChangeCallModeReq
    {
        public string callId { get; set; }
        public string terminalId { get; set; }
        public CallMode callMode { get; set; }
    }

    /// <summary>
    /// Starts the H.323 or SIP stack.
    /// </summary>
    public class InitStackReq
    {
        public RegType regType { get; set; }
    }

    /// <summary>
    /// Tells the engine where the provisioning configuration file is.
    /// </summary>
    public class SetConfigFilePathReq
    {
        public string path { get; set; }
    }

    /// <summary>
    /// Tells the engine to read the configuration file again.
    /// </summary>
    public class ConfigChangedReq
    {
    }

    /// <summary>
    /// Asks the call-control engine to exit.
    /// </summary>
    public class ExitControlReq
    {
    }

    /// <summary>
    /// Free-text command to the call-control engine, the counterpart of CC2UIReq, as a
    /// ';'-separated list of key=value items starting with MessageType=...
    /// </summary>
    public class UI2CCReq
    {
        public string req { get; set; }
    }
}
