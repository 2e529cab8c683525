namespace RealPresenceDesktop.XMLAPI.schema
{
    /// <summary>
    /// Status the content pairing libraries (PPCIPWin.dll, oculus_content.dll) report through
    /// their callback; the values are the libraries' codes: idle, connecting, connected, trying
    /// to play, playing.
    /// </summary>
    public enum PPCIPStatus
    {
        DEREGISTERED = 0,
        PAIRING = 1,
        PAIRED = 2,
        CONTENT_STARTED = 3,
        CONTENT_COVER = 4
    }

    /// <summary>
    /// Reason that comes with a PPCIPStatus (values 0 to 6 are the libraries' codes), and the
    /// room control connect errors that follow them.
    /// </summary>
    public enum PPCIPError
    {
        Success = 0,
        connectFailed = 1,
        incompatibleVersion = 2,
        invaildPassword = 3,
        ShareContentNoHDXError = 4,
        deviceBusy = 5,
        unknownError = 6,
        passwordRequired = 7,
        notSupported = 8,
        RC_REGISTER_ERROR = 9
    }

    /// <summary>
    /// Room system found by room device discovery; snr is the signal strength (0 to 100).
    /// </summary>
    public class RoomDevice
    {
        public string name { get; set; }
        public string ip { get; set; }
        public int snr { get; set; }
    }
}
