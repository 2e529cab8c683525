using RealPresenceDesktop.Model.Call;

namespace RealPresenceDesktop.Model.CallStatistics
{
    /// <summary>
    /// Media statistics of a call.
    /// </summary>
    public interface ICallStatisticsManager
    {
        /// <summary>
        /// Returns the same report object on every call, refilled for the given session.
        /// </summary>
        StatisticsInfo GetMediaStatistics(ICallSession callSession);
    }
}
