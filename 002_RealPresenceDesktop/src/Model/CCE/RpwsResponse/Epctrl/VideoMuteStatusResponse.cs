namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// Typed VideoMute status built by BasicStatusResponse: whether the room system's camera is
    /// muted.
    /// </summary>
    public class VideoMuteStatusResponse
    {
        public bool isMuted { get; set; }

        public VideoMuteStatusResponse(bool muted)
        {
            isMuted = muted;
        }
    }
}
