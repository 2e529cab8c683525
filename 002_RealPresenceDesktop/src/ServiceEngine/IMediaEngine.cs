/*
 * Declares the media-device contract. It covers listing and selecting audio and video devices and
 * monitors, and binding native window handles to video windows. It also covers in-call actions
 * such as mute, content sharing, DTMF, FECC, volume, music mode and SVC statistics.
 */
using System;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    public interface IMediaEngine
    {
        AudioInputDevice[] GetAudioInputs();

        void SetAudioInput(AudioInputDevice input);

        AudioOutputDevice[] GetAudioOutputs();

        void SetAudioOutput(AudioOutputDevice output);

        /// <summary>
        /// Alert sounds get their own output device, chosen apart from the one set through
        /// SetAudioOutput.
        /// </summary>
        void SetAlertAudioOutput(AudioOutputDevice output);
        VideoInputDevice[] GetVideoInputs();

        void SetVideoInput(VideoInputDevice input);

        Monitor[] GetMonitorInputs();

        /// <summary>
        /// The native window handle travels as an int, keyed by terminal and WindowId; DetachWindow
        /// undoes the binding for the same terminal and id.
        /// </summary>
        void AttachWindow(string terminalID, WindowId id, int windowHandle);

        void DetachWindow(string terminalID, WindowId id);

        void SetWindowState(WindowId id, WindowState state);

        bool SetLocalViewHide(bool bDisable);

        bool MuteCall(String terminalId, bool mute);

        /// <summary>
        /// windowIds is a single string, not a list, and is passed along with isZoomContent and
        /// monitorName; StopContent ends sharing for the same terminal.
        /// </summary>
        bool SendContent(String terminalId, bool isZoomContent, String monitorName, String windowIds);

        bool StopContent(String terminalId);

        MediaStatistics[] GetSVCMediaStatistics(String callID);

        void SendCallStartMessageToProvisionServer(String callId);

        void SendDTMF(string terminalId, DTMFKey key);

        void EnableSpeaker(SpeakerType type,bool enable, int duration, bool isEarlyMedia);

        void SendFECC(string terminalId, FECCKey key, FECCAction action);

        /// <summary>
        /// SetVolume and SetMicphoneVolume take plain ints, and this signature fixes no range for
        /// them.
        /// </summary>
        void SetVolume(int vol);
        void SetMicphoneVolume(int vol);

        void PopupCameraPropertyAdvancedSetting(int windowHandle);

        void SetMusicModeEnabled(string MsgId, bool isEnabled, bool isAutoDetectEnabled);

        void SendUI2MPReq(string value);
    }
}
