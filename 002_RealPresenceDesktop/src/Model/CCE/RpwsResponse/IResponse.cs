namespace RealPresenceDesktop.Model.CCE.RpwsResponse
{
    /// <summary>
    /// What every message parsed from the page answers, whatever its source and event.
    /// </summary>
    public interface IResponse
    {
        /// <summary>
        /// Whether the message reports success. Notifications that carry no result report true.
        /// </summary>
        bool IsOK();

        /// <summary>
        /// The failure text, empty when IsOK is true.
        /// </summary>
        string GetError();
    }
}
