/*
 * Delegate type for an incoming subscription request, given as JID and name, that returns a bool.
 */
namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate bool XMPPSubscriptionRequestHandler(string jid, string name);
}
