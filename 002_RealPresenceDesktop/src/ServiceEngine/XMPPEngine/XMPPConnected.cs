/*
 * Delegate type signalling a completed XMPP connection; it takes no arguments.
 */
namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void XMPPConnected();
}
