namespace RealPresenceDesktop.Model.CallHistory
{
    /// <summary>
    /// How a recorded call went. The numbers are stored in the call history database
    /// (0 outgoing, 1 incoming, 2 incoming missed, 3 outgoing unreachable), so they must not change.
    /// </summary>
    public enum CallDirection
    {
        OutgoingCall = 0,
        IncomingCall = 1,
        IncomingCallMissed = 2,
        OutgoingCallUnreachable = 3
    }
}
