namespace RealPresenceDesktop.Model.CCE
{
    /// <summary>
    /// Pairing state of the CCE session. CCEStatusManager holds the current value; CCEManager and
    /// the views follow it through CCEPairStatusChanged.
    /// </summary>
    public enum CCE_PAIR_STATUS
    {
        /// <summary>
        /// 0, so a status field that was never assigned reads as UNKNOWN: no pairing has been tried.
        /// </summary>
        UNKNOWN = 0,
        UNPAIRED,
        PAIRING,
        PAIRED,
        UNPAIRING,
        JOINING,
        JOINED,
        UNJOINING,
    }
}
