namespace RealPresenceDesktop.XMLAPI.response
{
    // Answer to RetrieveCalendarReq and acknowledgement of CalendarListReq.

    /// <summary>
    /// Answer to RetrieveCalendarReq; it carries no data.
    /// </summary>
    public class RetrieveCalendarResp
    {
    }

    /// <summary>
    /// Acknowledgement of CalendarListReq; it carries no data.
    /// </summary>
    public class CalendarListResp
    {
    }
}
