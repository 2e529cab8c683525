namespace RealPresenceDesktop.XMLAPI.response
{
    // Acknowledgements the client returns for the notifications of CallNotifications.cs.

    /// <summary>
    /// Acknowledgement of TerminalStatusChangedReq; it carries no data.
    /// </summary>
    public class TerminalStatusChangedResp
    {
    }

    /// <summary>
    /// Acknowledgement of IncomingCallReq; it carries no data.
    /// </summary>
    public class IncomingCallResp
    {
    }

    /// <summary>
    /// Acknowledgement of RegStateChangedReq; it carries no data.
    /// </summary>
    public class RegStateChangedResp
    {
    }

    /// <summary>
    /// Acknowledgement of BandwidthLimitationReq; it carries no data.
    /// </summary>
    public class BandwidthLimitationResp
    {
    }

    /// <summary>
    /// Acknowledgement of CC2UIReq; it carries no data.
    /// </summary>
    public class CC2UIResp
    {
    }
}
