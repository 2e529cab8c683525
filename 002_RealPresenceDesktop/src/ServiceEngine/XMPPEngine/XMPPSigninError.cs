/*
 * Delegate type reporting a sign-in failure as a ConnectionError value plus message text.
 */
namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void XMPPSigninError(ConnectionError err, string msg);
}
