/*
 * Delegate type reporting a buddy added to the roster, by JID.
 */
namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void XMPPRosterAddedHandler(string jid);
}
