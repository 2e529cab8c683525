namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// Typed VolumeRange status built by BasicStatusResponse: the lowest and highest volume the
    /// room system accepts.
    /// </summary>
    public class VolumeRangeStatusResponse
    {
        public int minVolume { get; set; }

        public int maxVolume { get; set; }

        public VolumeRangeStatusResponse(int min, int max)
        {
            minVolume = min;
            maxVolume = max;
        }
    }
}
