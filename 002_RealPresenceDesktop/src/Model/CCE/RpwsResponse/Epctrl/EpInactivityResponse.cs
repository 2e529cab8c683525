namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// Typed EpInactivity status built by BasicStatusResponse. An inactive room system is woken
    /// with a WakeEp request.
    /// </summary>
    public class EpInactivityResponse
    {
        public bool isInactive { get; set; }

        public EpInactivityResponse(bool inactive)
        {
            isInactive = inactive;
        }
    }
}
