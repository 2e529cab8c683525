using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.XMLAPI.request
{
    // Notifications the media processor sends to the client. The client acknowledges each XxxReq
    // with an empty RealPresenceDesktop.XMLAPI.response.XxxResp.

    /// <summary>
    /// The resolution of a received video changed.
    /// </summary>
    public class ResolutionChangedReq
    {
        public WindowId windowId { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    /// <summary>
    /// The content state of the call changed; reason is for example remoteReject or networkError.
    /// </summary>
    public class SetContentStatusReq
    {
        public ContentStatus contentStatus { get; set; }
        public string reason { get; set; }
    }

    /// <summary>
    /// The cameras changed.
    /// </summary>
    public class VideoInputChangedReq
    {
        public VideoInputDevice[] VideoInputDevice { get; set; }
    }

    /// <summary>
    /// The microphones changed.
    /// </summary>
    public class AudioInputChangedReq
    {
        public AudioInputDevice[] AudioInputDevice { get; set; }
    }

    /// <summary>
    /// The speakers changed.
    /// </summary>
    public class AudioOutputChangedReq
    {
        public AudioOutputDevice[] AudioOutputDevice { get; set; }
    }

    /// <summary>
    /// The local IP address changed.
    /// </summary>
    public class NicChangedReq
    {
        public string strNewIpAddr { get; set; }
    }

    /// <summary>
    /// The application shared as content was closed.
    /// </summary>
    public class AppContentClosedReq
    {
    }

    /// <summary>
    /// The monitors changed.
    /// </summary>
    public class OnMonitorInputsChangedReq
    {
        public Monitor[] Monitor { get; set; }
    }

    /// <summary>
    /// Where a video is rendered: the shared surface, its frame-ready event and lock, as native
    /// handle values.
    /// </summary>
    public class VideoRenderInfoChangedReq
    {
        public uint ssrc { get; set; }
        public long pSurface { get; set; }
        public long frameReadyEvent { get; set; }
        public long lockObject { get; set; }
        public WindowId windowId { get; set; }
    }

    /// <summary>
    /// Far-end camera control became available (true) or unavailable.
    /// </summary>
    public class SetFeccFlag2UIReq
    {
        public bool flag { get; set; }
    }

    /// <summary>
    /// A terminal switched to audio only (true) or back.
    /// </summary>
    public class SetAudioOnlyFlagReq
    {
        public string terminalId { get; set; }
        public bool flag { get; set; }
    }

    /// <summary>
    /// The layout of an SVC call has to be refreshed.
    /// </summary>
    public class SVCRefreshLayoutReq
    {
    }

    /// <summary>
    /// The stream ssrc became the active speaker (true) or stopped being it.
    /// </summary>
    public class SVCRefreshActiveSpeakerReq
    {
        public uint ssrc { get; set; }
        public bool isActive { get; set; }
    }

    /// <summary>
    /// The SVC video channels changed.
    /// </summary>
    public class ChannelStatusChangedReq
    {
        public SvcVideoChannelParam[] SvcVideoChannelParam { get; set; }
    }

    /// <summary>
    /// The system mute state of a device changed.
    /// </summary>
    public class SystemMuteStatusChangedReq
    {
        public SystemMuteDevice device { get; set; }

        public bool muted { get; set; }
    }

    /// <summary>
    /// The echo canceller state changed.
    /// </summary>
    public class AECStatusChangedReq
    {
        public AECStatus status { get; set; }
    }

    /// <summary>
    /// The shared application window got covered (true) or uncovered.
    /// </summary>
    public class AppContentLayeredStatusChangedReq
    {
        public bool newLayeredValue { get; set; }
    }

    /// <summary>
    /// Free-text event from the media processor, for example "YouAreMuted|Notify|true" or a
    /// "[CC]" closed caption.
    /// </summary>
    public class MP2UIReq
    {
        public string req { get; set; }
    }
}
