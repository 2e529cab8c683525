using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Tells that the system mute of one audio device changed.
    /// </summary>
    public class SystemMuteStatusChangedEventArgs : EventArgs
    {
        public SystemMuteStatusChangedEventArgs(SystemMuteDevice device, bool muted)
        {
            Device = device;
            Muted = muted;
        }

        public SystemMuteDevice Device
        {
            get;
            private set;
        }

        public bool Muted
        {
            get;
            private set;
        }
    }
}
