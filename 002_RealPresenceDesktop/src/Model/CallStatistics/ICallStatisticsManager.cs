using RealPresenceDesktop.Model.Call;

namespace RealPresenceDesktop.Model.CallStatistics
{
    /// <summary>
    /// Media statistics of a call, and the call-start report to the provisioning server.
    /// </summary>
    public interface ICallStatisticsManager
    {
        /// <summary>
        /// Returns the same report object on every call, refilled for the given session.
        /// </summary>
        StatisticsInfo GetMediaStatistics(ICallSession callSession);

        void SendCallStats(ICallSession callSession);
    }
}
