/*
 * Delegate type signalling an XMPP disconnect, carrying an int exit code.
 */
namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void XMPPDisconnected(int exitCode);
}
