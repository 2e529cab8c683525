using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.MediaControl
{
    /// <summary>
    /// Contract for local media: camera, speaker and mic levels, and placing rendered streams into
    /// windows.
    /// </summary>
    public interface IMediaControl
    {
        bool EnableCamera { get; set; }

        int SpeakerVolume { get; set; }

        bool SpeakerMute { get; set; }

        int MicphoneVolume { get; set; }

        event System.EventHandler<VideoRenderInfoChangedEventArgs> VideoRenderInfoChanged;

        event System.EventHandler SpeakerVolumeChanged;

        event System.EventHandler SpeakerMuteStatusChanged;

        void StopStream(string terminalID, string streamName);

        /// <summary>
        /// Places the stream into a WPF window; x and y default to 0 and the size to 320 by 240
        /// when omitted.
        /// </summary>
        void PlayStreamOn(string terminalID, string streamName, System.Windows.Window target, int x = 0, int y = 0, int width = 320, int height = 240);

        /// <summary>
        /// Same as the window overload but takes a raw native window handle, with the same 0,0 320
        /// by 240 defaults.
        /// </summary>
        void PlayStreamOn(string terminalID, string streamName, int winHandle, int x = 0, int y = 0, int width = 320, int height = 240);

        void MoveVideoPosition(string terminalID, int windowType, int left, int top, int width, int height);

        void SetVideoState(WindowId videoType, WindowState videoState);

        /// <summary>
        /// Reads the current mic volume back from MP as a short.
        /// </summary>
        short GetMicVolumeFromMP();

        /// <summary>
        /// Reads the current mic level in dBFS from MP as a short.
        /// </summary>
        short GetMicDBFSFromMP();

        /// <summary>
        /// Set the mic boost value to MP
        /// </summary>
        /// <param name="value">the mic boost value</param>
        void SetMicBoostToMP(int value);

        /// <summary>
        /// Get the mic boost value from MP
        /// </summary>
        /// <returns>Return the mic boost info from MP</returns>
        MicBoostInfo GetMicBoostFromMP();

        void RefreshLocalPreviewByCachedWindowInfo();

        /// <summary>
        /// duration is passed through with the enable flag, so callers choose how long the speaker
        /// change lasts.
        /// </summary>
        void EnableSpeaker(SpeakerType type, bool enable, int duration);

        /// <summary>
        /// Extra overload that also carries whether the audio is early media.
        /// </summary>
        void EnableSpeaker(SpeakerType type, bool enable, int duration, bool isEarlyMedia);

        void PopupCameraPropertyAdvancedSetting(int windowHandle);
        void EnableNoiseBlocker(bool flag);
        void StartCalibrateNoiseFloor();
        void StopCalibrateNoiseFloor();
        void DisableAEC(bool flag);
        void EnableMusicMode(bool musicModeFlag, bool autoDetectFlag);
        void SetSpeakerVolumeBySetting();
        void SetAudioMeterMicVol(int value);
        int GetAudioMeterMicVol();
    }

    /// <summary>
    /// Numeric values are fixed from 0 to 3, so AllIOSources keeps the value 3 for anything that
    /// stores or compares the number.
    /// </summary>
    public enum IOSourceType
    {
        VideoInputs = 0,
        AudioInputs = 1,
        AudioOutputs = 2,
        AllIOSources = 3
    }
}
