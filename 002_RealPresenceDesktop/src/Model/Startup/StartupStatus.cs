/*
 * Tracks startup as Unstart, which is 0, then Startuping, Success or Fail.
 */
namespace RealPresenceDesktop.Model.Startup
{
    public enum StartupStatus
    {
        Unstart,
        
        Startuping,
        
        Success,
        
        Fail
    }
}
