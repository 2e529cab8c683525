/*
 * Wraps each media request for the media processor. Every method builds one XMLAPI request object,
 * copies its arguments into the request's fields unchanged, and hands it to
 * ServiceEngine.SendMessageToMP. Where there is an answer to read, the method casts the reply with
 * "as" to the matching response type. The only shared state is the engine reference, so no method
 * depends on another having been called first, and nothing is kept between calls.
 */
using System;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.XMLAPI.response;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Sends device, window and in-call media requests to the media processor. Each method sends
    /// one request and waits for its reply; a query returns null and a command returns false when
    /// no reply of the expected type comes back.
    /// </summary>
    class MediaEngine : IMediaEngine
    {
        /// <summary>
        /// Every request in this class goes through this engine; it is the one field, set once by
        /// the constructor and never replaced.
        /// </summary>
        private ServiceEngine _engine;

        /// <summary>
        /// The engine is stored without a check, so a null engine only shows up as a
        /// NullReferenceException on the first request.
        /// </summary>
        public MediaEngine(ServiceEngine engine)
        {
            _engine = engine;
        }

        #region IMediaEngine Members

        public AudioInputDevice[] GetAudioInputs()
        {
            GetAudioInputsReq req = new GetAudioInputsReq();
            // The "as" cast turns both a missing reply and a reply of another type into null
            // instead of throwing an InvalidCastException.
            GetAudioInputsResp resp = _engine.SendMessageToMP(req) as GetAudioInputsResp;
            // A null here can mean no reply or a reply whose list was itself null. Callers should
            // treat null and an empty array separately.
            return resp == null ? null : resp.AudioInputDevice;
        }

        public void SetAudioInput(AudioInputDevice input)
        {
            SetAudioInputReq req = new SetAudioInputReq();
            req.AudioInputDevice = input;
            // The reply is discarded, so the caller of a setter gets no sign of whether the media
            // processor accepted the device.
            _engine.SendMessageToMP(req);
        }

        public AudioOutputDevice[] GetAudioOutputs()
        {
            GetAudioOutputsReq req = new GetAudioOutputsReq();
            GetAudioOutputsResp resp = _engine.SendMessageToMP(req) as GetAudioOutputsResp;
            return resp == null ? null : resp.AudioOutputDevice;
        }

        public void SetAudioOutput(AudioOutputDevice output)
        {
            SetAudioOutputReq req = new SetAudioOutputReq();
            req.AudioOutputDevice = output;
            _engine.SendMessageToMP(req);
        }

        /// <summary>
        /// Chooses the device that plays ring and alert tones, apart from the call audio.
        /// </summary>
        public void SetAlertAudioOutput(AudioOutputDevice output)
        {
            SetAlertAudioOutputReq req = new SetAlertAudioOutputReq();
            req.AudioOutputDevice = output;
            _engine.SendMessageToMP(req);
        }

        public VideoInputDevice[] GetVideoInputs()
        {
            GetVideoInputsReq req = new GetVideoInputsReq();
            GetVideoInputsResp resp = _engine.SendMessageToMP(req) as GetVideoInputsResp;
            return resp == null ? null : resp.VideoInputDevice;
        }

        public void SetVideoInput(VideoInputDevice input)
        {
            SetVideoInputReq req = new SetVideoInputReq();
            req.VideoInputDevice = input;
            _engine.SendMessageToMP(req);
        }

        public Monitor[] GetMonitorInputs()
        {
            GetMonitorInputsReq req = new GetMonitorInputsReq();
            GetMonitorInputsResp resp = _engine.SendMessageToMP(req) as GetMonitorInputsResp;
            // Same pattern as the device queries. The monitor names returned here are the values
            // SendContent expects in monitorName.
            return resp == null ? null : resp.Monitor;
        }

        /// <summary>
        /// The native window handle travels as an int inside the request, together with the
        /// terminal and the window slot it is bound to.
        /// </summary>
        public void AttachWindow(string terminalID, WindowId id, int windowHandle)
        {
            AttachWindowReq req = new AttachWindowReq();
            req.terminalId = terminalID;
            req.windowId = id;
            req.windowHandle = windowHandle;
            _engine.SendMessageToMP(req);
        }

        /// <summary>
        /// Only the terminal and window slot are sent; no handle is needed to undo an AttachWindow.
        /// </summary>
        public void DetachWindow(string terminalID, WindowId id)
        {
            DetachWindowReq req = new DetachWindowReq();
            req.terminalId = terminalID;
            req.windowId = id;
            _engine.SendMessageToMP(req);
        }

        public void SetWindowState(WindowId id, WindowState state)
        {
            SetWindowStateReq req = new SetWindowStateReq();
            req.windowId = id;
            req.windowState = state;
            _engine.SendMessageToMP(req);
        }

        public bool SetLocalViewHide(bool bDisable)
        {
            SetLocalViewHideReq req = new SetLocalViewHideReq();
            req.hide = bDisable;
            SetLocalViewHideResp resp = _engine.SendMessageToMP(req) as SetLocalViewHideResp;
            // True only says that a SetLocalViewHideResp came back. No field of the reply is read,
            // so an answer that reports a failure still gives true.
            return resp == null ? false : true;
        }

        public bool MuteCall(String terminalId, bool mute)
        {
            MuteCallReq req = new MuteCallReq();
            req.terminalId = terminalId;
            req.mute = mute;
            MuteCallResp resp = _engine.SendMessageToMP(req) as MuteCallResp;
            // As with SetLocalViewHide, the result reflects only the type of the reply, not its
            // content.
            return resp == null ? false : true;
        }

        /// <summary>
        /// Shares the named monitor, or the windows listed in windowIds when sharing applications.
        /// </summary>
        public bool SendContent(String terminalId, bool isZoomContent, String monitorName, String windowIds)
        {
            SendContentReq req = new SendContentReq();
            req.terminalId = terminalId;
            req.isZoomContent = isZoomContent;
            req.monitorName = monitorName;
            req.windowIds = windowIds;
            // The arguments are logged before sending, so the log shows the attempt even when no
            // reply follows.
            LogManager.Debug("MediaEngine::SendContent terminal : {0}, monitor : {1}, windows : {2}", terminalId, monitorName, windowIds);
            SendContentResp resp = _engine.SendMessageToMP(req) as SendContentResp;
            // False when no SendContentResp arrives; the reply's content is not examined.
            return resp == null ? false : true;
        }

        public bool StopContent(String terminalId)
        {
            StopContentReq req = new StopContentReq();
            req.terminalId = terminalId;
            StopContentResp resp = _engine.SendMessageToMP(req) as StopContentResp;
            // Same rule as SendContent: true for any StopContentResp.
            return resp == null ? false : true;
        }

        public MediaStatistics[] GetSVCMediaStatistics(String callID)
        {
            GetSVCMediaStatisticsReq req = new GetSVCMediaStatisticsReq();
            req.callId = callID;
            GetSVCMediaStatisticsResp resp = _engine.SendMessageToMP(req) as GetSVCMediaStatisticsResp;
            // Null when no reply of this type arrives, so callers must check before walking the
            // statistics for callID.
            return resp == null ? null : resp.MediaStatistics;
        }

        /// <summary>
        /// Asks the media processor to report the start of this call to the provisioning server.
        /// </summary>
        public void SendCallStartMessageToProvisionServer(String callId)
        {
            SendCallStartMessageReq req = new SendCallStartMessageReq();
            req.callId = callId;
            _engine.SendMessageToMP(req);
        }

        public void SendDTMF(string terminalId, DTMFKey key)
        {
            SendDTMFReq req = new SendDTMFReq();
            req.terminalId = terminalId;
            // The key is sent as one request per call; a sequence of digits needs one call for
            // each key.
            req.key = key;
            _engine.SendMessageToMP(req);
        }

        public void EnableSpeaker(SpeakerType type, bool enable, int duration, bool isEarlyMedia)
        {
            EnableSpeakerReq req = new EnableSpeakerReq();
            req.speakerType = type;
            req.enable = enable;
            // Duration and the early-media flag are passed through as given; this method neither
            // checks nor converts them.
            req.duration = duration;
            req.isEarlyMedia = isEarlyMedia;
            _engine.SendMessageToMP(req);
        }

        public void SendFECC(string terminalId, FECCKey key, FECCAction action)
        {
            SendFECCReq req = new SendFECCReq();
            req.terminalId = terminalId;
            req.key = key;
            // Key and action go in one request, so each camera movement step (for example a start
            // and a stop) is a separate call.
            req.action = action;
            _engine.SendMessageToMP(req);
        }

        public void SetVolume(int vol)
        {
            SetVolumeReq req = new SetVolumeReq();
            // The volume is copied as given, with no range check in this method.
            req.volume = vol;
            _engine.SendMessageToMP(req);
        }

        public void SetMicphoneVolume(int vol)
        {
            SetMicphoneVolumeReq req = new SetMicphoneVolumeReq();
            req.volume = vol;
            _engine.SendMessageToMP(req);
        }

        /// <summary>
        /// Opens the camera driver's own property dialog, owned by the given window.
        /// </summary>
        public void PopupCameraPropertyAdvancedSetting(int windowHandle)
        {
            PopupCameraPropertyAdvancedSettingReq req = new PopupCameraPropertyAdvancedSettingReq();
            req.windowHandle = windowHandle;
            _engine.SendMessageToMP(req);
        }

        public void SetMusicModeEnabled(string MsgId, bool isEnabled, bool isAutoDetectEnabled)
        {
            SetMusicModeEnabledReq req = new SetMusicModeEnabledReq();
            // The caller's MsgId goes into the request unchanged, so the caller can tell this
            // request apart.
            req.msgId = MsgId;
            req.isEnabled = isEnabled;
            req.isAutoDetectEnabled = isAutoDetectEnabled;
            _engine.SendMessageToMP(req);
        }

        /// <summary>
        /// Sends a free-text command such as "FaceLighten|EnableFaceLighten|true"; answers come
        /// back as MP2UI notifications.
        /// </summary>
        public void SendUI2MPReq(string value)
        {
            UI2MPReq req = new UI2MPReq();
            req.req = value;
            // The text is passed unchanged. Its pipe-separated format is read only by the media
            // processor, and the reply is discarded here.
            _engine.SendMessageToMP(req);
        }

        #endregion
    }
}
