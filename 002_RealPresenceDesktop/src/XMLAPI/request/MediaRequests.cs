namespace RealPresenceDesktop.XMLAPI.request
{
    /// <summary>
    /// Asks the media processor to exit; answered by ExitMpResp.
    /// </summary>
    public class ExitMpReq
    {
    }
}
