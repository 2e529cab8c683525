/*
 * Single shared facade that turns UI-level media requests into calls on the service engine's
 * IMediaEngine and directly into functions exported by the native MediaProcessor library. Its one
 * instance is created eagerly and pulls its engine and event dispatcher from ServiceEngineFactory.
 * It re-raises the dispatcher's render-info notices as its own event. Speaker volume and mute are
 * cached fields, and both feed SetSpeakerVolumeBySetting, so the engine gets the effective level.
 * Playing the local people stream records its window handle and geometry in a cache; moving video
 * updates that geometry, stopping the stream clears the cache, and
 * RefreshLocalPreviewByCachedWindowInfo replays it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using WindowState = RealPresenceDesktop.XMLAPI.schema.WindowState;
using RealPresenceDesktop.ServiceEngine;


namespace RealPresenceDesktop.Model.MediaControl
{
    public class MediaController : IMediaControl
    {
        /// <summary>
        /// Message id handed to the engine with each music mode change in EnableMusicMode.
        /// </summary>
        private const string ENABLE_MUSIC_MODE_MSG_ID = "MediaMusicModeEnableMsg";

        /// <summary>
        /// Built during type initialization, so the constructor, with its engine lookups and
        /// initial volume push, has run once before the first Instance() call returns.
        /// </summary>
        private static readonly MediaController _instance =
            new MediaController();

        public event EventHandler<VideoRenderInfoChangedEventArgs>
            VideoRenderInfoChanged;
        public event EventHandler SpeakerVolumeChanged;
        public event EventHandler SpeakerMuteStatusChanged;

        /// <summary>
        /// Entry points with no CallingConvention use the platform default (stdcall on 32-bit
        /// Windows), while those marked Cdecl use cdecl; each must match how the native export is
        /// declared.
        /// </summary>
        [DllImport("MediaProcessor.dll")]
        public static extern void MP_MoveVideoWindow(string terminalID,
            int windowType, int left, int top,
            int width, int height);

        [DllImport("MediaProcessor.dll")]
        public static extern void MP_SetVideoWindowPos(string terminalID,
            int windowType, int bTop);

        [DllImport("MediaProcessor.dll")]
        public static extern Int16 MP_GetMicVolumeFromMP();

        [DllImport("MediaProcessor.dll",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern void enableNoiseBlocker(int flag);

        [DllImport("MediaProcessor.dll")]
        public static extern Int16 MP_GetMicDBFSFromMP();

        [DllImport("MediaProcessor.dll",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern void MP_GetMicBoostFromMP(ref int min,
            ref int max, ref int step, ref int currentValue);

        [DllImport("MediaProcessor.dll",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern void MP_SetMicBoostToMP(int currentValue);

        [DllImport("MediaProcessor.dll")]
        public static extern void MP_StartCalibrateNoiseFloor();

        [DllImport("MediaProcessor.dll")]
        public static extern void MP_StopCalibrateNoiseFloor();

        /// <summary>
        /// A C# bool parameter is marshalled by default as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("MediaProcessor.dll",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern void MP_DisableAEC(bool flag);

        [DllImport("MediaProcessor.dll",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern void MP_EnableMusicMode(bool flag);

        [DllImport("MediaProcessor.dll",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern void MP_SetAudioMeterMicVol(UInt32 dwVol);

        [DllImport("MediaProcessor.dll",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern void MP_GetAudioMeterMicVol(ref UInt32 volume);

        /// <summary>
        /// Remembers where the local people preview was last placed. Because it is a struct held in
        /// a field, SaveInfo, Clear and direct field writes change the stored value in place.
        /// Copying it to a local or exposing it through a property would make those writes act on a
        /// copy.
        /// </summary>
        struct StreamWindowInfoCache
        {
            public string _terminalID;
            public int _winHandle;
            public int _x;
            public int _y;
            public int _width;
            public int _height;

            public void SaveInfo(string terminalID, int handle,
                int x, int y, int width, int height)
            {
                _terminalID = terminalID;
                _winHandle = handle;
                _x = x;
                _y = y;
                _width = width;
                _height = height;
            }

            /// <summary>
            /// Only the handle is reset, because a zero handle is what
            /// RefreshLocalPreviewByCachedWindowInfo checks; the old geometry left behind is then
            /// ignored.
            /// </summary>
            public void Clear()
            {
                _winHandle = 0;
            }
        }

        IMediaEngine _mediaEngine;
        IMediaEventDispatcher _mediaEventDispatcher;
        bool _enableCamera = false;
        /// <summary>
        /// Starts at 0, so the constructor's assignment of 70 counts as a change and reaches the
        /// engine.
        /// </summary>
        int _speakerVolume = 0;
        bool _speakerMute = false;
        int _micphoneVolume = 0;

        StreamWindowInfoCache _localPreviewWindowInfoCache =
            new StreamWindowInfoCache();

        private MediaController()
        {
            _mediaEngine = ServiceEngineFactory.Instance().GetMediaEngine();
            _mediaEventDispatcher =
                ServiceEngineFactory.Instance().GetMediaEventDispatcher();
            // Dispatcher notices are forwarded through OnVideoRenderInfoChanged, which re-raises
            // them with this controller as sender.
            _mediaEventDispatcher.VideoRenderInfoChanged +=
                OnVideoRenderInfoChanged;

            // Goes through the setter: 70 differs from the initial 0, so the engine gets
            // SetVolume(70) and SpeakerVolumeChanged is raised while no outside handler can be
            // attached yet.
            SpeakerVolume = 70;
            // Equal to the initial false, so this assignment changes nothing and calls nothing.
            SpeakerMute = false;
            
        }
        public static IMediaControl Instance()
        {
            return _instance;
        }

        public void OnVideoRenderInfoChanged
            (object sender, VideoRenderInfoChangedEventArgs args)
        {
            // Handlers see this controller, not the dispatcher, as sender; with no subscribers the
            // notice is dropped.
            if (VideoRenderInfoChanged != null)
            {
                VideoRenderInfoChanged(this, args);
            }
        }

        public void EnableSpeaker(SpeakerType type, bool enable, int duration)
        {
            // Delegates to the full overload with isEarlyMedia false.
            EnableSpeaker(type, enable, duration, false);
        }

        public void EnableSpeaker(SpeakerType type, bool enable, int duration,
            bool isEarlyMedia)
        {
            _mediaEngine.EnableSpeaker(type, enable, duration, isEarlyMedia);
        }

        public bool EnableCamera
        {
            get
            {
                return _enableCamera;
            }

            set
            {
                // The value is stored and the engine is told on every set, even when the value is
                // unchanged: true shows the local people window as a preview, false hides it.
                _enableCamera = value;
                if (_enableCamera)
                {
                    _mediaEngine.SetWindowState(WindowId.LOCALPEOPLE_ID,
                        WindowState.WINDOW_PREVIEW);
                }
                else
                {
                    _mediaEngine.SetWindowState(WindowId.LOCALPEOPLE_ID,
                        WindowState.WINDOW_HIDDEN);
                }
            }
        }

        public bool SpeakerMute
        {
            get
            {
                return _speakerMute;
            }

            set
            {
                // Only a real change recomputes the engine volume and raises
                // SpeakerMuteStatusChanged, with null event args.
                if (_speakerMute != value)
                {
                    _speakerMute = value;
                    SetSpeakerVolumeBySetting();
                    if (SpeakerMuteStatusChanged != null)
                    {
                        SpeakerMuteStatusChanged(this, null);
                    }
                }
            }
        }

        public int SpeakerVolume
        {
            get
            {
                return _speakerVolume;
            }

            set
            {
                // Same change guard as SpeakerMute: setting 50 twice sends one SetVolume call and
                // raises one event.
                if (_speakerVolume != value)
                {
                    _speakerVolume = value;
                    SetSpeakerVolumeBySetting();
                    if (SpeakerVolumeChanged != null)
                    {
                        SpeakerVolumeChanged(this, null);
                    }
                }
            }
        }

        public void SetSpeakerVolumeBySetting()
        {
            // Mute overrides the level without touching the stored volume: with volume 70 and mute
            // on, the engine gets 0, and turning mute off sends 70 again.
            int volume = 0;
                volume = _speakerVolume;
            if (_speakerMute == true)
            {
                volume = 0;
            }
            
            _mediaEngine.SetVolume(volume);
        }

        public int MicphoneVolume
        {
            get
            {
                return _micphoneVolume;
            }

            set
            {
                // Change-guarded like the speaker settings, but no event is raised for microphone
                // volume.
                if (_micphoneVolume != value)
                {
                    _micphoneVolume = value;
                    _mediaEngine.SetMicphoneVolume(_micphoneVolume);
                }
            }
        }

        public void PlayStreamOn(string terminalID, string streamName,
            Window target, int x = 0, int y = 0,
            int width = 320, int height = 240)
        {
            // WindowInteropHelper exposes the Win32 handle behind the WPF window; the int overload
            // then passes that handle to the engine.
            int targetHandle =
                 (int)(new WindowInteropHelper(target)).Handle;
            PlayStreamOn(terminalID, streamName, targetHandle, x, y, width, height);
        }

        public void PlayStreamOn(string terminalID, string streamName, int winHandle,
            int x = 0, int y = 0, int width = 320, int height = 240)
        {
            // Each stream name maps to an engine WindowId and to the window type index given to
            // MP_MoveVideoWindow: remote_people 1, local_people 0, remote_content 2, pip_video 3.
            // The window is attached before it is positioned. Any other name does nothing, and a
            // null name throws NullReferenceException.
            if (streamName.Equals("remote_people"))
            {
                _mediaEngine.AttachWindow(terminalID,
                    WindowId.REMOTEPEOPLE_ID, winHandle);
                MP_MoveVideoWindow(terminalID, 1, x, y, width, height);
            }
            else if (streamName.Equals("local_people"))
            {
                _mediaEngine.AttachWindow(terminalID,
                    WindowId.LOCALPEOPLE_ID, winHandle);
                MP_MoveVideoWindow(terminalID, 0, x, y, width, height);
                // Only the local preview is cached, so RefreshLocalPreviewByCachedWindowInfo can
                // later recreate it at the same handle and rectangle.
                _localPreviewWindowInfoCache.SaveInfo(
                    terminalID, winHandle, x, y, width, height);
            }
            else if (streamName.Equals("remote_content"))
            {
                _mediaEngine.AttachWindow(terminalID,
                    WindowId.LOCALCONTENT_ID, winHandle);
                MP_MoveVideoWindow(terminalID, 2, x, y, width, height);
            }
            else if (streamName.Equals("pip_video"))
            {
                _mediaEngine.AttachWindow(terminalID,
                    WindowId.REMOTEPIPVIDEO_ID, winHandle);
                MP_MoveVideoWindow(terminalID, 3, x, y, width, height);
            }
        }

        public void StopStream(string terminalID, string streamName)
        {
            // Uses the same name matching as PlayStreamOn; unknown names are ignored.
            if (streamName.Equals("remote_people"))
            {
                _mediaEngine.DetachWindow(terminalID,
                    WindowId.REMOTEPEOPLE_ID);
            }
            else if (streamName.Equals("local_people"))
            {
                // Zeroing the cached handle makes any later refresh a no-op until local_people is
                // played again.
                _localPreviewWindowInfoCache.Clear();
                _mediaEngine.DetachWindow(terminalID,
                    WindowId.LOCALPEOPLE_ID);
            }
            else if (streamName.Equals("remote_content"))
            {
                _mediaEngine.DetachWindow(terminalID,
                    WindowId.LOCALCONTENT_ID);
            }
            else if (streamName.Equals("pip_video"))
            {
                _mediaEngine.DetachWindow(terminalID,
                    WindowId.REMOTEPIPVIDEO_ID);
            }
        }

        public void RefreshLocalPreviewByCachedWindowInfo()
        {
            // A zero handle means local_people has not been played or was stopped, so nothing
            // happens.
            if (_localPreviewWindowInfoCache._winHandle != 0)
            {

                Rect srcRect = new Rect(
                    _localPreviewWindowInfoCache._x,
                    _localPreviewWindowInfoCache._y,
                    _localPreviewWindowInfoCache._width,
                    _localPreviewWindowInfoCache._height);
                Rect destRect = new Rect();
                // The cached rectangle goes through ViewUtils.ConvertCoordinatesBack before local
                // video is started at the cached handle.
                ViewUtils.ConvertCoordinatesBack(srcRect, ref destRect);
                DeviceUtils.StartLocalVideo(
                    _localPreviewWindowInfoCache._winHandle,
                    destRect.X, 
                    destRect.Y,
                    destRect.Width,
                    destRect.Height);
                    
                // Dispatcher.Invoke runs the show/hide decision synchronously on the UI thread and
                // blocks the caller until it finishes. The local video is shown only while the
                // main window has no CentralPanel.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (ViewUtils.WPFWindow().CentralPanel == null)
                    {
                        DeviceUtils.ShowLocalVideo();
                    }
                    else
                    {
                        DeviceUtils.HideLocalVideo();
                    }
                }));
            }
        }

        /// <summary>
        /// Keeps the cached geometry in step with moves and leaves the handle unchanged.
        /// </summary>
        void updateVideoRect(int x, int y, int width, int height)
        {
            _localPreviewWindowInfoCache._x = x;
            _localPreviewWindowInfoCache._y = y;
            _localPreviewWindowInfoCache._width = width;
            _localPreviewWindowInfoCache._height = height;
        }

        public void MoveVideoPosition(
            string terminalID,
            int windowType, int left, int top, int width, int height)
        {
            // Moves the native window first, then records the new rectangle so a later refresh
            // uses it.
            MP_MoveVideoWindow(terminalID, windowType, left, top,
                width, height);
            updateVideoRect(left, top, width, height);
        }

        public void SetVideoState(WindowId videoType, WindowState videoState)
        {
            _mediaEngine.SetWindowState(videoType, videoState);
        }

        public void PopupCameraPropertyAdvancedSetting(int windowHandle)
        {
            _mediaEngine.PopupCameraPropertyAdvancedSetting(windowHandle);
        }

        public Int16 GetMicVolumeFromMP()
        {
            return MP_GetMicVolumeFromMP();
        }
        
        public void EnableNoiseBlocker(bool flag)
        {
            // The native export takes an int, so the flag becomes 1 or 0; each call is logged.
            if (flag == true)
            {
                enableNoiseBlocker(1);
                LogManager.Debug("NoiseBlockerEnabled");
            }
            else
            {
                enableNoiseBlocker(0);
                LogManager.Debug("NoiseBlockerDisabled");
            }
        }

        public Int16 GetMicDBFSFromMP()
        {
            return MP_GetMicDBFSFromMP();
        }

        public void SetMicBoostToMP(int value)
        {
            MP_SetMicBoostToMP(value);
        }

        /// <summary>
        ///     Sets whether the manual or automated music setting was chosen by
        ///     the user.
        /// </summary>
        public void EnableMusicMode(bool musicModeFlag, bool autoDetectFlag)
        {
            // Both flags go to the engine with the fixed message id; only the music mode flag is
            // logged.
            _mediaEngine.SetMusicModeEnabled(ENABLE_MUSIC_MODE_MSG_ID,
                musicModeFlag, autoDetectFlag);
            LogManager.Debug("EnableMusicMode:" + musicModeFlag.ToString());
        }

        public MicBoostInfo GetMicBoostFromMP()
        {
            // The locals start at 0 because ref arguments must be definitely assigned. The native
            // call overwrites them, and they are then copied into a new MicBoostInfo.
            int min = 0;
            int max = 0;
            int step = 0;
            int currentValue = 0;

            MP_GetMicBoostFromMP(ref min, ref max, ref step, ref currentValue);
            return new MicBoostInfo() { Min = min, Max = max, Step = step, CurrentValue = currentValue };
        }

        public void StartCalibrateNoiseFloor()
        {
            MP_StartCalibrateNoiseFloor();
        }

        public void StopCalibrateNoiseFloor()
        {
            MP_StopCalibrateNoiseFloor();
        }

        public void DisableAEC(bool flag)
        {
            MP_DisableAEC(flag);
            LogManager.Debug("Disable AEC:" + flag.ToString());
        }

        public void SetAudioMeterMicVol(int value)
        {
            // The cast is unchecked by default, so a negative value wraps: -1 arrives as
            // 4294967295.
            MP_SetAudioMeterMicVol((UInt32)value);
        }

        public int GetAudioMeterMicVol()
        {
            UInt32 volume = 0;
            MP_GetAudioMeterMicVol(ref volume);
            // A native value above int.MaxValue comes back negative after this cast; for example,
            // 4294967295 becomes -1.
            return ((int)volume);
        }
    }
}
