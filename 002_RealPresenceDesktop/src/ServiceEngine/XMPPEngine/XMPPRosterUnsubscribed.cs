/*
 * Delegate type reporting that the subscription with the given JID ended.
 */
namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void XMPPRosterUnsubscribed(string jid);
}
