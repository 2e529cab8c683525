namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// Typed AudioMute status built by BasicStatusResponse: whether the room system's microphone
    /// is muted.
    /// </summary>
    public class AudioMuteStatusResponse
    {
        public bool isMuted { get; set; }

        public AudioMuteStatusResponse(bool muted)
        {
            isMuted = muted;
        }
    }
}
