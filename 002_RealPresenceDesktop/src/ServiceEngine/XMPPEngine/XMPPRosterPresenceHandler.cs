/*
 * Delegate type for a buddy's presence: JID, name, int presence and three capability flags.
 */
namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void XMPPRosterPresenceHandler(string jid, string name, int presence, bool extVideoCap, bool extInACallCap, bool extChatCap);
}
