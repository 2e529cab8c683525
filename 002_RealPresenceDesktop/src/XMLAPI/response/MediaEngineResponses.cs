using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.XMLAPI.response
{
    // Answers of the media processor to the requests in request/MediaEngineRequests.cs.

    /// <summary>
    /// The audio input devices.
    /// </summary>
    public class GetAudioInputsResp
    {
        public AudioInputDevice[] AudioInputDevice { get; set; }
    }

    /// <summary>
    /// Answer to SetAudioInputReq; it carries no data.
    /// </summary>
    public class SetAudioInputResp
    {
    }

    /// <summary>
    /// The audio output devices.
    /// </summary>
    public class GetAudioOutputsResp
    {
        public AudioOutputDevice[] AudioOutputDevice { get; set; }
    }

    /// <summary>
    /// Answer to SetAudioOutputReq; it carries no data.
    /// </summary>
    public class SetAudioOutputResp
    {
    }

    /// <summary>
    /// Answer to SetAlertAudioOutputReq; it carries no data.
    /// </summary>
    public class SetAlertAudioOutputResp
    {
    }

    /// <summary>
    /// The video input devices.
    /// </summary>
    public class GetVideoInputsResp
    {
        public VideoInputDevice[] VideoInputDevice { get; set; }
    }

    /// <summary>
    /// Answer to SetVideoInputReq; it carries no data.
    /// </summary>
    public class SetVideoInputResp
    {
    }

    /// <summary>
    /// The monitors that can be shared.
    /// </summary>
    public class GetMonitorInputsResp
    {
        public Monitor[] Monitor { get; set; }
    }

    /// <summary>
    /// Answer to AttachWindowReq; it carries no data.
    /// </summary>
    public class AttachWindowResp
    {
    }

    /// <summary>
    /// Answer to DetachWindowReq; it carries no data.
    /// </summary>
    public class DetachWindowResp
    {
    }

    /// <summary>
    /// Answer to SetWindowStateReq; it carries no data.
    /// </summary>
    public class SetWindowStateResp
    {
    }

    /// <summary>
    /// Answer to SetLocalViewHideReq; it carries no data.
    /// </summary>
    public class SetLocalViewHideResp
    {
    }

    /// <summary>
    /// Answer to MuteCallReq; it carries no data.
    /// </summary>
    public class MuteCallResp
    {
    }

    /// <summary>
    /// Answer to SendContentReq; it carries no data.
    /// </summary>
    public class SendContentResp
    {
    }

    /// <summary>
    /// Answer to StopContentReq; it carries no data.
    /// </summary>
    public class StopContentResp
    {
    }

    /// <summary>
    /// One entry for each media channel of the call.
    /// </summary>
    public class GetSVCMediaStatisticsResp
    {
        public MediaStatistics[] MediaStatistics { get; set; }
    }

    /// <summary>
    /// Answer to SendCallStartMessageReq; it carries no data.
    /// </summary>
    public class SendCallStartMessageResp
    {
    }

    /// <summary>
    /// Answer to SendDTMFReq; it carries no data.
    /// </summary>
    public class SendDTMFResp
    {
    }

    /// <summary>
    /// Answer to EnableSpeakerReq; it carries no data.
    /// </summary>
    public class EnableSpeakerResp
    {
    }

    /// <summary>
    /// Answer to SendFECCReq; it carries no data.
    /// </summary>
    public class SendFECCResp
    {
    }

    /// <summary>
    /// Answer to SetVolumeReq; it carries no data.
    /// </summary>
    public class SetVolumeResp
    {
    }

    /// <summary>
    /// Answer to SetMicphoneVolumeReq; it carries no data.
    /// </summary>
    public class SetMicphoneVolumeResp
    {
    }

    /// <summary>
    /// Answer to PopupCameraPropertyAdvancedSettingReq; it carries no data.
    /// </summary>
    public class PopupCameraPropertyAdvancedSettingResp
    {
    }

    /// <summary>
    /// Answer to SetMusicModeEnabledReq; it carries no data.
    /// </summary>
    public class SetMusicModeEnabledResp
    {
    }

    /// <summary>
    /// Answer to UI2MPReq; it carries no data.
    /// </summary>
    public class UI2MPResp
    {
    }
}
