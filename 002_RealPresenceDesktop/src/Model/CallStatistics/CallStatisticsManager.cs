/*
 * Builds a statistics report for one call session from the media engine's per-channel statistics,
 * and asks the engine to send a call-start message for a session. GetMediaStatistics clears a
 * single shared report and fills in the call type and rate. It turns each MediaStatistics entry
 * into a ChannelInfo with a display name, participant label and CSRC group, then sorts the
 * channels with a chain of comparers. Each comparer decides on one attribute and passes ties to
 * the next: direction, CSRC group, audio versus video, people versus content video, then rate.
 */
using System;
using System.Linq;

using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.Call;

namespace RealPresenceDesktop.Model.CallStatistics
{
    /// <summary>
    /// This class responsible for analyzing terminals' media stats and 
    /// interacting with terminal to give out call stats messages.
    /// </summary>
    class CallStatisticsManager : ICallStatisticsManager
    {
        #region private vairables

        private IMediaEngine mediaEngine;
        /// <summary>
        /// One report instance is reused: each GetMediaStatistics call clears it, refills it and
        /// returns the same object, so a result a caller already holds changes on the next call.
        /// </summary>
        private StatisticsInfo report;
        private ICallSession _callSession = null;

        #endregion

        #region Public interface

        /// <summary>
        /// Construcor
        /// </summary>
        /// <param name="engine"></param>
        public CallStatisticsManager(IMediaEngine engine)
        {
            mediaEngine = engine;
            report = new StatisticsInfo();
        }

        /// <summary>
        /// Interface to ask for call stats by call session
        /// </summary>
        /// <param name="callSession"></param>
        /// <returns></returns>
        public StatisticsInfo GetMediaStatistics(ICallSession callSession )
        {
            // clear last stats
            report.Clear();
            // Call types other than H323 and SIP leave CallType as Clear left it.
            switch (callSession.callType)
            { 
                
                case CallType.H323:
                    report.CallType = "H323";
                    break;
                case CallType.SIP:
                    report.CallType = "SIP";
                    break;
            }
            report.CallRate = callSession.callRate.ToString();
            MediaStatistics[] stats =  null;
            // A null result leaves the report with only the call type and rate, and no channels.
            stats = mediaEngine.GetSVCMediaStatistics(callSession.terminalId);

            if (stats != null)
            {
                foreach (MediaStatistics stat in stats)
                {
                    ParseMediaStatisticItem(stat);
                }
            
                // sorting
                report.Channels.Sort(CompareChannelInfos);
            }
            return report;
        }

        /// <summary>
        /// Interface to send Call Start message to provision server
        /// </summary>
        /// <param name="callSession"></param>
        public void SendCallStats(ICallSession callSession)
        {
            // Only the terminal id is passed; the report is not involved.
            mediaEngine.SendCallStartMessageToProvisionServer(callSession.terminalId);
        }

        #endregion

        #region interanal implementation

        /// <summary>
        /// helper function to normalize data from terminal
        /// </summary>
        /// <param name="stat"></param>
        /// <returns></returns>
        private bool ParseMediaStatisticItem(MediaStatistics stat)
        {
            // Adds one channel to the report and returns true unless a parse throws; the caller
            // ignores the result.
            ChannelInfo channel = new ChannelInfo();

            // The channel kind is read from substrings of the raw name. "ARX" is a receive audio
            // channel, "PVTX" a transmit people-video channel and "CVRX" a receive content
            // channel, since "CV" marks content and any "A" marks audio.
            channel.IsRecvChannel = (stat.channelName.IndexOf("RX") != -1);
            channel.IsAudioChannel = (stat.channelName.IndexOf("A") != -1);
            channel.IsContentChannel = (stat.channelName.IndexOf("CV") != -1);

            if (channel.IsRecvChannel)
            {
                if (stat.strCSRC != null && stat.strCSRC.IndexOf("null") == -1)
                {
                    // Values containing "null" are skipped; any other text must parse as an
                    // unsigned decimal, or uint.Parse throws.
                    channel.CSRC = uint.Parse(stat.strCSRC);

                    // NOTE: Round down to nearest hex 40 value.
                    // The CSRC value becomes the "Remote - #" value in the Participant column of the Media Statistics UI table.
                    // Therefore we round down to the nearest 40 to ensure that they all get lumped into one participant entry in the UI table.
                    channel.CSRCGroup = channel.CSRC & 0xFFFFFFC0;
                }
            }
            if (channel.IsAudioChannel)
            {
                // if name is empty, it can be local loopback or from MCU like audio rx
                // and the name will be replace by "Remote", or "Local"
                channel.Participant = stat.strParticipantName;

                channel.ChannelName = ReadableChannelName(stat.channelName);

                channel.Protocol = stat.audioProtocol;
                channel.Rate = stat.audioRate;
                // Audio rows show "N/A" for rate used, frame rate and format; both branches add a
                // "%" suffix to the packet loss.
                channel.RateUsed = "N/A";
                // audio does not have formate and frameRate
                channel.FrameRate = "N/A";

                channel.PacketsLost = stat.audioPacketsLost;
                channel.PacketLossRate = stat.packetLoss + "%";
                channel.Jitter = stat.audioJitter;
                channel.Format = "N/A";
                channel.ErrorConcealment = stat.errorConcealment;
                channel.Encrypted = stat.audioEncrypt;
                uint ssrc = uint.MaxValue;
                uint.TryParse(stat.strSSRC, out ssrc);
                channel.SSRC = ssrc;
            }
            else
            {
                channel.Participant = stat.strParticipantName;
                channel.ChannelName = ReadableChannelName(stat.channelName);

                channel.Protocol = stat.videoProtocol;
                channel.Rate = stat.videoRate;
                channel.RateUsed = stat.videoRateUsed;
                channel.FrameRate = stat.videoFrameRate;

                channel.PacketsLost = stat.videoPacketsLost;
                channel.PacketLossRate = stat.packetLoss + "%";
                channel.Jitter = stat.videoJitter;
                channel.Format = stat.videoFormat;
                channel.ErrorConcealment = stat.errorConcealment;
                channel.Encrypted = stat.videoEncrypt;
                uint ssrc = uint.MaxValue;
                uint.TryParse(stat.strSSRC, out ssrc);
                channel.SSRC = ssrc;
            }

            // Missing names, and names containing "null", are replaced. Receive channels become
            // "Remote", or "Remote - " plus the CSRC group in hex when CSRC is non-zero; transmit
            // channels become "Local".
            if (channel.Participant == null || channel.Participant.Equals(string.Empty)
                || (channel.Participant.IndexOf("null")!= -1))
            {
                if (channel.IsRecvChannel)
                {
                    if (channel.CSRC == 0)
                    {
                        channel.Participant = "Remote";
                    }
                    else
                    {
                        channel.Participant = string.Format("Remote - {0:X}", channel.CSRCGroup); // display in hex format instead of decimal format
                    }
                }
                else
                {
                    channel.Participant = "Local";
                }
            }


            report.Channels.Add(channel);
            return true;
        }
        private int CompareChannelInfos(ChannelInfo x, ChannelInfo y)
        {
            return CompareChannelsWithDirection(x, y);
        }
        private int CompareChannelsWithDirection(ChannelInfo x, ChannelInfo y)
        {
            // Returns 1 when x receives and y transmits, so transmit channels sort ahead of
            // receive channels; channels with the same direction fall through to the CSRC group.
            if (x.IsRecvChannel && !y.IsRecvChannel)
            {
                return 1;
            }
            else if (!x.IsRecvChannel && y.IsRecvChannel)
            {
                return -1;
            }
            return CompareChannelsWithCSRCGroup(x, y);
        }
        private int CompareChannelsWithCSRCGroup(ChannelInfo x, ChannelInfo y)
        {
            if (x.CSRCGroup < y.CSRCGroup)
            {
                return -1;
            }
            else if (x.CSRCGroup > y.CSRCGroup)
            {
                return 1;
            }
            return CompareChannelsWithMediaType(x, y);
        }
        private int CompareChannelsWithMediaType(ChannelInfo x, ChannelInfo y)
        {
            // Two audio channels compare equal here and never reach the rate check; audio sorts
            // before video.
            if (x.IsAudioChannel && y.IsAudioChannel)
            {
                return 0;
            }
            else if (x.IsAudioChannel)
            {
                return -1;
            }
            else if (y.IsAudioChannel)
            {
                return 1;
            }

            return CompareChannelsWithVideoType(x, y);
        }
        private int CompareChannelsWithVideoType(ChannelInfo x, ChannelInfo y)
        {
            // Two content channels tie without a rate comparison, so only pairs of people-video
            // channels reach CompareVideoChannelsWithRate.
            if (x.IsContentChannel && y.IsContentChannel)
            {
                return 0;
            }
            else if (x.IsContentChannel)
            {
                return 1;
            }
            else if (y.IsContentChannel)
            {
                return -1;
            }

            return CompareVideoChannelsWithRate(x, y);
        }
        private int CompareVideoChannelsWithRate(ChannelInfo x, ChannelInfo y)
        {
            // lower rate is front
            uint rateX = uint.Parse(x.Rate);
            uint rateY = uint.Parse(y.Rate);
            if (rateX > rateY)
            {
                return 1;
            }
            else if (rateX < rateY)
            {
                return -1;
            }
            return 0;
        }

        // local function interfaces
        private string ReadableChannelName(string channelName)
        {
            // Names outside the six known codes map to null, which then becomes the displayed
            // ChannelName.
            string hunmanReadableName = null;
            switch (channelName)
            {
                case "PVRX":
                    hunmanReadableName = "People Rx";
                    break;
                case "PVTX":
                    hunmanReadableName = "People Tx";
                    break;
                case "CVRX":
                    hunmanReadableName = "Content Rx";
                    break;
                case "CVTX":
                    hunmanReadableName = "Content Tx";
                    break;
                case "ARX":
                    hunmanReadableName = "Audio Rx";
                    break;
                case "ATX":
                    hunmanReadableName = "Audio Tx";
                    break;
                default:
                    break;
            }
            return hunmanReadableName;
        }
        #endregion
    }
}
