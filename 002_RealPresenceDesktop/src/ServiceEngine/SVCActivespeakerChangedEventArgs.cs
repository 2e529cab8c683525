using System;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Tells whether the stream with this SSRC now carries the active speaker.
    /// </summary>
    public class SVCActivespeakerChangedEventArgs : EventArgs
    {
        public SVCActivespeakerChangedEventArgs(uint ssrc, bool isActive)
        {
            Ssrc = ssrc;
            IsActive = isActive;
        }

        public uint Ssrc
        {
            get;
            private set;
        }

        public bool IsActive
        {
            get;
            private set;
        }
    }
}
