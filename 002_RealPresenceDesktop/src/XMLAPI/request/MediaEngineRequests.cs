using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.XMLAPI.request
{
    // Requests the media engine (ServiceEngine.MediaEngine) sends to the media processor. Each
    // XxxReq is answered by RealPresenceDesktop.XMLAPI.response.XxxResp.

    /// <summary>
    /// Asks for the audio input devices.
    /// </summary>
    public class GetAudioInputsReq
    {
    }

    /// <summary>
    /// Selects the audio input device.
    /// </summary>
    public class SetAudioInputReq
    {
        public AudioInputDevice AudioInputDevice { get; set; }
    }

    /// <summary>
    /// Asks for the audio output devices.
    /// </summary>
    public class GetAudioOutputsReq
    {
    }

    /// <summary>
    /// Selects the audio output device for call audio.
    /// </summary>
    public class SetAudioOutputReq
    {
        public AudioOutputDevice AudioOutputDevice { get; set; }
    }

    /// <summary>
    /// Selects the audio output device for ring and alert tones.
    /// </summary>
    public class SetAlertAudioOutputReq
    {
        public AudioOutputDevice AudioOutputDevice { get; set; }
    }

    /// <summary>
    /// Asks for the video input devices.
    /// </summary>
    public class GetVideoInputsReq
    {
    }

    /// <summary>
    /// Selects the camera.
    /// </summary>
    public class SetVideoInputReq
    {
        public VideoInputDevice VideoInputDevice { get; set; }
    }

    /// <summary>
    /// Asks for the monitors that can be shared.
    /// </summary>
    public class GetMonitorInputsReq
    {
    }

    /// <summary>
    /// Renders the terminal's video of windowId into the native window windowHandle.
    /// </summary>
    public class AttachWindowReq
    {
        public string terminalId { get; set; }
        public WindowId windowId { get; set; }
        public int windowHandle { get; set; }
    }

    /// <summary>
    /// Stops rendering the terminal's video of windowId.
    /// </summary>
    public class DetachWindowReq
    {
        public string terminalId { get; set; }
        public WindowId windowId { get; set; }
    }

    /// <summary>
    /// Shows, previews or hides the video of windowId.
    /// </summary>
    public class SetWindowStateReq
    {
        public WindowId windowId { get; set; }
        public WindowState windowState { get; set; }
    }

    /// <summary>
    /// Hides (true) or shows (false) the local self view.
    /// </summary>
    public class SetLocalViewHideReq
    {
        public bool hide { get; set; }
    }

    /// <summary>
    /// Mutes or unmutes the microphone in the terminal's call.
    /// </summary>
    public class MuteCallReq
    {
        public string terminalId { get; set; }
        public bool mute { get; set; }
    }

    /// <summary>
    /// Starts sharing content in the terminal's call: the monitor monitorName, or the windows listed in windowIds.
    /// </summary>
    public class SendContentReq
    {
        public string terminalId { get; set; }
        public bool isZoomContent { get; set; }
        public string monitorName { get; set; }
        public string windowIds { get; set; }
    }

    /// <summary>
    /// Stops sharing content in the terminal's call.
    /// </summary>
    public class StopContentReq
    {
        public string terminalId { get; set; }
    }

    /// <summary>
    /// Asks for the statistics of every media channel of the call.
    /// </summary>
    public class GetSVCMediaStatisticsReq
    {
        public string callId { get; set; }
    }

    /// <summary>
    /// Has the start of the call reported to the provisioning server.
    /// </summary>
    public class SendCallStartMessageReq
    {
        public string callId { get; set; }
    }

    /// <summary>
    /// Sends one DTMF tone in the terminal's call.
    /// </summary>
    public class SendDTMFReq
    {
        public string terminalId { get; set; }
        public DTMFKey key { get; set; }
    }

    /// <summary>
    /// Starts or stops a speaker sound of the given type; duration in milliseconds, isEarlyMedia for the ringback of an outgoing call.
    /// </summary>
    public class EnableSpeakerReq
    {
        public SpeakerType speakerType { get; set; }
        public bool enable { get; set; }
        public int duration { get; set; }
        public bool isEarlyMedia { get; set; }
    }

    /// <summary>
    /// Sends a far-end camera control key press or release in the terminal's call.
    /// </summary>
    public class SendFECCReq
    {
        public string terminalId { get; set; }
        public FECCKey key { get; set; }
        public FECCAction action { get; set; }
    }

    /// <summary>
    /// Sets the speaker volume.
    /// </summary>
    public class SetVolumeReq
    {
        public int volume { get; set; }
    }

    /// <summary>
    /// Sets the microphone volume.
    /// </summary>
    public class SetMicphoneVolumeReq
    {
        public int volume { get; set; }
    }

    /// <summary>
    /// Opens the camera driver's property dialog owned by windowHandle.
    /// </summary>
    public class PopupCameraPropertyAdvancedSettingReq
    {
        public int windowHandle { get; set; }
    }

    /// <summary>
    /// Turns music mode and its automatic detection on or off; msgId names the setting message.
    /// </summary>
    public class SetMusicModeEnabledReq
    {
        public string msgId { get; set; }
        public bool isEnabled { get; set; }
        public bool isAutoDetectEnabled { get; set; }
    }

    /// <summary>
    /// Free-text command to the media processor, the counterpart of MP2UIReq.
    /// </summary>
    public class UI2MPReq
    {
        public string req { get; set; }
    }
}
