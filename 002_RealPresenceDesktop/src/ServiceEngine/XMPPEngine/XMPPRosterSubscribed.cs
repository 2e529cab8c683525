/*
 * Delegate type reporting a subscription established with the given JID.
 */
namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void XMPPRosterSubscribed(string jid);
}
