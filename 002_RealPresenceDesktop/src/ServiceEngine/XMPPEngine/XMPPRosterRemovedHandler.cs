/*
 * Delegate type reporting a buddy removed from the roster, by JID.
 */
namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void XMPPRosterRemovedHandler(string jid);
}
