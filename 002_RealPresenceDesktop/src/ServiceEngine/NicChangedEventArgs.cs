using System;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries the IP address call control now uses after a network interface change.
    /// </summary>
    public class NicChangedEventArgs : EventArgs
    {
        public NicChangedEventArgs(string newIPAddressStr)
        {
            NewIPAddressStr = newIPAddressStr;
        }

        public string NewIPAddressStr
        {
            get;
            private set;
        }
    }
}
