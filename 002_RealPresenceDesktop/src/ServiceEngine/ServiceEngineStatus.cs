/*
 * Lists the service engine's lifecycle states, from Initializing at zero through Ready, Stopping
 * and Stoped, plus Error.
 */
namespace RealPresenceDesktop.ServiceEngine
{
    public enum ServiceEngineStatus
    {
        Initializing = 0,
        Ready,
        Stopping,
        Stoped,
        Error
    }
}
