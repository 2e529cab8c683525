using System.Collections.Generic;

namespace RealPresenceDesktop.Model.CallStatistics
{
    /// <summary>
    /// The statistics of one call: its protocol and rate as text, and one row per media channel.
    /// </summary>
    public class StatisticsInfo
    {
        private readonly List<ChannelInfo> _channels = new List<ChannelInfo>();

        public StatisticsInfo()
        {
            Clear();
        }

        /// <summary>
        /// "H323" or "SIP"; empty when the call type is neither.
        /// </summary>
        public string CallType { get; set; }

        public string CallRate { get; set; }

        public List<ChannelInfo> Channels
        {
            get { return _channels; }
        }

        /// <summary>
        /// Empties the texts and the channel rows so the report can be filled again.
        /// </summary>
        public void Clear()
        {
            CallType = string.Empty;
            CallRate = string.Empty;
            _channels.Clear();
        }
    }
}
