/*
 * Delegate type for an incoming chat message, given as text first and sender JID second.
 */
namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void MessageHandler(string message, string jid);
}
