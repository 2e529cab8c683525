using System;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Asks for a new sign-in because the local address or DNS server changed; either value is
    /// empty when call control did not send it.
    /// </summary>
    public class ReLoginReqEventArgs : EventArgs
    {
        public ReLoginReqEventArgs(string ipAddress, string dnsServer)
        {
            IpAddress = ipAddress;
            DnsServer = dnsServer;
        }

        public string IpAddress
        {
            get;
            private set;
        }

        public string DnsServer
        {
            get;
            private set;
        }
    }
}
