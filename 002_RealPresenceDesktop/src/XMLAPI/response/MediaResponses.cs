namespace RealPresenceDesktop.XMLAPI.response
{
    // Answer of the media processor to ExitMpReq.

    /// <summary>
    /// Answer to ExitMpReq; it carries no data.
    /// </summary>
    public class ExitMpResp
    {
    }
}
