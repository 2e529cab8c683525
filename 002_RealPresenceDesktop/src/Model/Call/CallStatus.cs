namespace RealPresenceDesktop.Model.Call
{
    /// <summary>
    /// Life cycle of one call session. An outgoing call goes idle, dialPending, ringing, connected;
    /// an incoming one idle, incomingCall, acceptPending, connected. Hanging up passes through
    /// hangupPending; every call ends with disconnected (when the far end or the engine ends it)
    /// and closed, after which the session is removed.
    /// </summary>
    public enum CallStatus
    {
        idle,
        dialPending,
        ringing,
        incomingCall,
        acceptPending,
        connected,
        hangupPending,
        disconnected,
        closed
    }
}
