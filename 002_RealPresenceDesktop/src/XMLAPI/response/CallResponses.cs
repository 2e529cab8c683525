namespace RealPresenceDesktop.XMLAPI.response
{
    // Answers of the call-control engine to the requests of CallRequests.cs.

    /// <summary>
    /// Answer to CreateCallReq: the id of the new call.
    /// </summary>
    public class CreateCallResp
    {
        public string callId { get; set; }
    }

    /// <summary>
    /// Answer to DialTerminalReq: the id of the dialled terminal.
    /// </summary>
    public class DialTerminalResp
    {
        public string terminalId { get; set; }
    }

    /// <summary>
    /// Answer to AnswerTerminalReq; it carries no data.
    /// </summary>
    public class AnswerTerminalResp
    {
    }

    /// <summary>
    /// Answer to HangUpTerminalReq; it carries no data.
    /// </summary>
    public class HangUpTerminalResp
    {
    }

    /// <summary>
    /// Answer to CallOverReq; it carries no data.
    /// </summary>
    public class CallOverResp
    {
    }

    /// <summary>
    /// Answer to ChangeCallModeReq; it carries no data.
    /// </summary>
    public class ChangeCallModeResp
    {
    }

    /// <summary>
    /// Answer to InitStackReq; it carries no data.
    /// </summary>
    public class InitStackResp
    {
    }

    /// <summary>
    /// Answer to SetConfigFilePathReq; it carries no data.
    /// </summary>
    public class SetConfigFilePathResp
    {
    }

    /// <summary>
    /// Answer to ConfigChangedReq; it carries no data.
    /// </summary>
    public class ConfigChangedResp
    {
    }

    /// <summary>
    /// Answer to ExitControlReq; it carries no data.
    /// </summary>
    public class ExitControlResp
    {
    }

    /// <summary>
    /// Answer to UI2CCReq; it carries no data.
    /// </summary>
    public class UI2CCResp
    {
    }
}
