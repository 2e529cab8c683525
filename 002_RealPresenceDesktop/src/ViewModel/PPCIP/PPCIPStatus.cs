/*
 * Defines the PPCIP connection states, the reasons a state changes, and a callback delegate that
 * reports a status and its reason together.
 */
namespace RealPresenceDesktop.ViewModel.PPCIP
{
    public enum PPCIPStatus
    {
        PPCIP_STAT_IDLE = 0,
        PPCIP_STAT_CONNECTING = 1,
        PPCIP_STAT_CONNECTED = 2,
        PPCIP_STAT_TRYPLAY = 3,
        PPCIP_STAT_PLAYING = 4,
        /// <summary>
        /// Shares value 0 with PPCIP_STAT_IDLE, so the two cannot be told apart at runtime.
        /// </summary>
        PPCIP_STAT_DISCONNECTED = PPCIP_STAT_IDLE,
    }

    public enum PPCIPStatusChangeReason
    {
        PPCIP_OK = 0,
        PPCIP_CONNECTION_FAILED = 1,
        PPCIP_INCORRECT_VERSION = 2,
        PPCIP_INVALID_PASSWORD = 3,
        PPCIP_CONTENT_COVERED = 4,
        PPCIP_FAREND_BUSY = 5,
        PPCIP_UNKNOWN = 6,
    }

    public delegate void PPCIPStatusCallback(PPCIPStatus status, PPCIPStatusChangeReason reason);
}
