/*
 * Contract for the media control facade that callers obtain from MediaController.Instance(). It
 * raises render-info, speaker volume and speaker mute notices. It covers speaker, camera and
 * microphone settings, attaching and detaching video streams to windows, and positioning and
 * showing video windows. It also covers microphone processing controls: boost, noise blocking,
 * music mode, noise floor calibration and AEC.
 */
using System;

using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.MediaControl
{
    public interface IMediaControl
    {
        event EventHandler<VideoRenderInfoChangedEventArgs>
            VideoRenderInfoChanged;
        void OnVideoRenderInfoChanged
            (object sender, VideoRenderInfoChangedEventArgs args);

        event EventHandler SpeakerVolumeChanged;

        event EventHandler SpeakerMuteStatusChanged;

        void EnableSpeaker(SpeakerType type, bool enable, int duration);

        void EnableSpeaker
            (SpeakerType type, bool enable, int duration, bool isEarlyMedia);

        bool EnableCamera { set; get; }

        void SetSpeakerVolumeBySetting();

        int SpeakerVolume { set; get; }

        bool SpeakerMute { set; get; }

        int MicphoneVolume { set; get; }

        /// <summary>
        /// Default arguments declared here apply when calling through an IMediaControl reference,
        /// because C# takes defaults from the static type at compile time. The class repeats the
        /// same values: position 0, 0 and size 320 by 240.
        /// </summary>
        void PlayStreamOn
            (string terminalID, string streamName, System.Windows.Window target,
            int x = 0, int y = 0, int width = 320, int height = 240);
        //windows handle
        void PlayStreamOn
            (string terminalID, string streamName, int winHandle, 
            int x = 0, int y = 0, int width = 320, int height = 240);

        void StopStream(string terminalID, string streamName);

        void RefreshLocalPreviewByCachedWindowInfo();

        void MoveVideoPosition
            (string terminalID, int windowType,
             int left, int top, int width, int height);

        void SetVideoState(WindowId videoType, WindowState videoState);
        void PopupCameraPropertyAdvancedSetting(int windowHandle);

        short GetMicVolumeFromMP();
        void EnableNoiseBlocker(bool flag);
        short GetMicDBFSFromMP();
        void SetMicBoostToMP(int value);
        void EnableMusicMode(bool musicModeFlag, bool autoDetectFlag);
        MicBoostInfo GetMicBoostFromMP();
        int GetAudioMeterMicVol();
        void SetAudioMeterMicVol(int value);

        void StartCalibrateNoiseFloor();
        void StopCalibrateNoiseFloor();
        void DisableAEC(bool flag);
    }
}
