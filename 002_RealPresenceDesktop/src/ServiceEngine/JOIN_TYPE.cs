namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// indicate the type of the join to call
    /// </summary>
    public enum JOIN_TYPE
    {
        /// <summary>
        /// Explicit 0 and 1 so stored or passed values keep their meaning.
        /// </summary>
        CLICK_TO_JOIN = 0,
        DIAL_OUT = 1,
    }
}
