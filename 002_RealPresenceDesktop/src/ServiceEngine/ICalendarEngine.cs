/*
 * Starts a calendar query from credentials, a server URI and an interval, and stops it.
 */
namespace RealPresenceDesktop.ServiceEngine
{
    public interface ICalendarEngine
    {
        void StartCalendarQuery(string userName, string password, string serverUri, int interval);

        void StopCalendarQuery();
    }
}
