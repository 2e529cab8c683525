/*
 * Delegate type delivering one loaded roster entry as JID and nickname.
 */
namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void XMPPRosterLoaded(string jid, string nickName);
}
