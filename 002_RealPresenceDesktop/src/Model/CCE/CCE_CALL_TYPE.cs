namespace RealPresenceDesktop.Model.CCE
{
    /// <summary>
    /// How the paired room system takes part in the meeting, as reported by
    /// CCEManager.GetCCECallType.
    /// </summary>
    public enum CCE_CALL_TYPE
    {
        UNKNOWN = 0,
        CLICK_TO_JOIN_CALL,
        DIAL_OUT_CALL,
        P2P_CALL,
    }
}
