using System;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Tells whether the user is speaking while muted (true) or the hint can go away (false).
    /// </summary>
    public class YouAreMutedChangedEventArgs : EventArgs
    {
        public YouAreMutedChangedEventArgs(bool isUrMuted)
        {
            IsUrMuted = isUrMuted;
        }

        public bool IsUrMuted
        {
            get;
            private set;
        }
    }
}
