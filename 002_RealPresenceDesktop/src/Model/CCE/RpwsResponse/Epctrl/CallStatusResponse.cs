namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// Typed CallStatus built by BasicStatusResponse. callInfo is never null.
    /// </summary>
    public class CallStatusResponse
    {
        public CallStatusInfo callInfo { get; set; }

        public CallStatusResponse(CallStatusInfo info)
        {
            callInfo = info;
        }
    }
}
