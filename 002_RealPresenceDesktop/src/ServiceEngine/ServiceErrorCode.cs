/*
 * Lists service error codes; ConnectionFailed is the only member, so its value is zero.
 */
namespace RealPresenceDesktop.ServiceEngine
{
    public enum ServiceErrorCode
    {
        ConnectionFailed
    }
}
