namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// Typed VolumeLevel status built by BasicStatusResponse: the room system's speaker volume.
    /// </summary>
    public class VolumeLevelResponse
    {
        public int volumeLevel { get; set; }

        public VolumeLevelResponse(int level)
        {
            volumeLevel = level;
        }
    }
}
