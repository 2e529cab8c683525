/*
 * Delegate type signalling that roster retrieval has finished; it takes no arguments.
 */
namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void XMPPGetRosterFinished();
}
