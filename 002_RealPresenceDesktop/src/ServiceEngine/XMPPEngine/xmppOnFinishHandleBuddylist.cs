/*
 * Native callback shape signalling the end of the buddy list; it takes no arguments.
 */
namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void xmppOnFinishHandleBuddylist();
}
