namespace RealPresenceDesktop.Model.CCE
{
    /// <summary>
    /// Why the meeting service dropped this client from a joined meeting.
    /// </summary>
    public enum DROP_DOWM_REASON
    {
        UNKNOWN = 0,

        /// <summary>
        /// Another attendee with the same address joined (MEA_STATUS_ATTENDEE_WITH_SAME_ADDRESS_JOINED).
        /// </summary>
        DUPLICATE_USER_LOGIN,
    }
}
