namespace RealPresenceDesktop.Model.Call
{
    /// <summary>
    /// Positions in ICallManager.callSessions. The client runs one call at a time, so only the
    /// first position is used.
    /// </summary>
    public enum CallIndex
    {
        FIRSTCALL = 0
    }
}
