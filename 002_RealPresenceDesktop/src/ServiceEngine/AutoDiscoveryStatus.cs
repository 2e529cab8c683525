/*
 * Outcome of auto-discovery; SUCCESS is 0, so a default value reads as success.
 */
namespace RealPresenceDesktop.ServiceEngine
{
    public enum AutoDiscoveryStatus
    {
        SUCCESS = 0,

        FAILED
    }
}
