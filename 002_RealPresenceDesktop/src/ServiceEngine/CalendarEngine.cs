/*
 * Turns calendar start and stop calls into RetrieveCalendarReq messages sent through the shared
 * ServiceEngine. It also defines two event-argument types that wrap a calendar list request and a
 * bandwidth limitation request for event handlers.
 */
using System;
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.XMLAPI.response;
using RealPresenceDesktop.XMLAPI.schema;
namespace RealPresenceDesktop.ServiceEngine
{
    class CalendarEngine : ICalendarEngine
    {
        private ServiceEngine _engine;
        public CalendarEngine(ServiceEngine engine)
        {
            _engine = engine;
        }
        /// <summary>
        /// Each argument is copied onto the request unchanged, with interval going into
        /// checkMsgInterval. No reply is read.
        /// </summary>
        public void StartCalendarQuery(string userName, string password, string serverUri, int interval)
        {
            RetrieveCalendarReq req = new RetrieveCalendarReq();
            req.command = "start";
            req.username = userName;
            req.password = password;
            req.calanderServerUri = serverUri;
            req.checkMsgInterval = interval;
            _engine.SendMessageToCC(req);
        }
        public void StopCalendarQuery()
        {
            RetrieveCalendarReq req = new RetrieveCalendarReq();
            // The command is what marks this as a stop. The other fields are set to blank and zero
            // values rather than left unset.
            req.command = "stop";
            req.username = "";
            req.password = "";
            req.calanderServerUri = "";
            req.checkMsgInterval = 0;
            _engine.SendMessageToCC(req);
        }
    }

    public class CalendarInfoChangedEventArgs : EventArgs
    {
        public CalendarInfoChangedEventArgs(CalendarListReq req)
        {
            CalendarInfo = req;
        }
        /// <summary>
        /// The private setter lets handlers read the wrapped request but not replace it.
        /// </summary>
        public CalendarListReq CalendarInfo { get; private set; }
    }

    public class BandwidthLimitationEventArgs : EventArgs
    {
        public BandwidthLimitationEventArgs(BandwidthLimitationReq req)
        {
            LimitationInfo = req;
        }
        public BandwidthLimitationReq LimitationInfo { get; private set; }
    }
}
