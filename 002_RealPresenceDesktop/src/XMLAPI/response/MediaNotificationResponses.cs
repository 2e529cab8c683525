namespace RealPresenceDesktop.XMLAPI.response
{
    // Acknowledgements the client returns for the notifications of MediaNotifications.cs.

    /// <summary>
    /// Acknowledgement of ResolutionChangedReq; it carries no data.
    /// </summary>
    public class ResolutionChangedResp
    {
    }

    /// <summary>
    /// Acknowledgement of SetContentStatusReq; it carries no data.
    /// </summary>
    public class SetContentStatusResp
    {
    }

    /// <summary>
    /// Acknowledgement of VideoInputChangedReq; it carries no data.
    /// </summary>
    public class VideoInputChangedResp
    {
    }

    /// <summary>
    /// Acknowledgement of AudioInputChangedReq; it carries no data.
    /// </summary>
    public class AudioInputChangedResp
    {
    }

    /// <summary>
    /// Acknowledgement of AudioOutputChangedReq; it carries no data.
    /// </summary>
    public class AudioOutputChangedResp
    {
    }

    /// <summary>
    /// Acknowledgement of NicChangedReq; it carries no data.
    /// </summary>
    public class NicChangedResp
    {
    }

    /// <summary>
    /// Acknowledgement of AppContentClosedReq; it carries no data.
    /// </summary>
    public class AppContentClosedResp
    {
    }

    /// <summary>
    /// Acknowledgement of OnMonitorInputsChangedReq; it carries no data.
    /// </summary>
    public class OnMonitorInputsChangedResp
    {
    }

    /// <summary>
    /// Acknowledgement of VideoRenderInfoChangedReq; it carries no data.
    /// </summary>
    public class VideoRenderInfoChangedResp
    {
    }

    /// <summary>
    /// Acknowledgement of SetFeccFlag2UIReq; it carries no data.
    /// </summary>
    public class SetFeccFlag2UIResp
    {
    }

    /// <summary>
    /// Acknowledgement of SetAudioOnlyFlagReq; it carries no data.
    /// </summary>
    public class SetAudioOnlyFlagResp
    {
    }

    /// <summary>
    /// Acknowledgement of SVCRefreshLayoutReq; it carries no data.
    /// </summary>
    public class SVCRefreshLayoutResp
    {
    }

    /// <summary>
    /// Acknowledgement of SVCRefreshActiveSpeakerReq; it carries no data.
    /// </summary>
    public class SVCRefreshActiveSpeakerResp
    {
    }

    /// <summary>
    /// Acknowledgement of ChannelStatusChangedReq; it carries no data.
    /// </summary>
    public class ChannelStatusChangedResp
    {
    }

    /// <summary>
    /// Acknowledgement of SystemMuteStatusChangedReq; it carries no data.
    /// </summary>
    public class SystemMuteStatusChangedResp
    {
    }

    /// <summary>
    /// Acknowledgement of AECStatusChangedReq; it carries no data.
    /// </summary>
    public class AECStatusChangedResp
    {
    }

    /// <summary>
    /// Acknowledgement of AppContentLayeredStatusChangedReq; it carries no data.
    /// </summary>
    public class AppContentLayeredStatusChangedResp
    {
    }

    /// <summary>
    /// Acknowledgement of MP2UIReq; it carries no data.
    /// </summary>
    public class MP2UIResp
    {
    }
}
