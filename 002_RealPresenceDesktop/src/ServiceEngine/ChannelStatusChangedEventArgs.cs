using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries the parameters of the video channels of a multi-stream (SVC) call after one of
    /// them changed.
    /// </summary>
    public class ChannelStatusChangedEventArgs : EventArgs
    {
        public ChannelStatusChangedEventArgs(SvcVideoChannelParam[] channelParams)
        {
            ChannelParams = channelParams;
        }

        public SvcVideoChannelParam[] ChannelParams
        {
            get;
            private set;
        }
    }
}
