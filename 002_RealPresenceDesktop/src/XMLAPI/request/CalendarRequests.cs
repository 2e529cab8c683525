namespace RealPresenceDesktop.XMLAPI.request
{
    /// <summary>
    /// Starts ("start") or stops ("stop") polling the calendar server every checkMsgInterval.
    /// </summary>
    public class RetrieveCalendarReq
    {
        public string command { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string calanderServerUri { get; set; }
        public int checkMsgInterval { get; set; }
    }

    /// <summary>
    /// Notification: the meetings of the calendar as a JSON list; statusCode 0 means success.
    /// </summary>
    public class CalendarListReq
    {
        public int statusCode { get; set; }
        public string calendarList { get; set; }
    }
}
