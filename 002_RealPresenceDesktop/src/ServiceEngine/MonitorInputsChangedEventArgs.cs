using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries the complete list of monitors after the display setup changed.
    /// </summary>
    public class MonitorInputsChangedEventArgs : EventArgs
    {
        public MonitorInputsChangedEventArgs(Monitor[] monitors)
        {
            Monitors = monitors;
        }

        public Monitor[] Monitors
        {
            get;
            private set;
        }
    }
}
