namespace RealPresenceDesktop.Model.CallStatistics
{
    /// <summary>
    /// One row of the media statistics table: a sent or received audio, people-video or content
    /// channel, with its figures as the engine reports them (text, or "N/A" where audio has none).
    /// </summary>
    public class ChannelInfo
    {
        public bool IsRecvChannel { get; set; }

        public bool IsAudioChannel { get; set; }

        public bool IsContentChannel { get; set; }

        /// <summary>
        /// Contributing source of a received channel; 0 when the engine gave none.
        /// </summary>
        public uint CSRC { get; set; }

        /// <summary>
        /// CSRC rounded down to a multiple of 0x40, so the channels of one remote participant share
        /// a group.
        /// </summary>
        public uint CSRCGroup { get; set; }

        public uint SSRC { get; set; }

        public string Participant { get; set; }

        public string ChannelName { get; set; }

        public string Protocol { get; set; }

        public string Rate { get; set; }

        public string RateUsed { get; set; }

        public string FrameRate { get; set; }

        public string PacketsLost { get; set; }

        public string PacketLossRate { get; set; }

        public string Jitter { get; set; }

        public string Format { get; set; }

        public string ErrorConcealment { get; set; }

        public string Encrypted { get; set; }
    }
}
