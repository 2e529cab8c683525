/*
 * Runs a process-wide singleton behind the music-mode controls: microphone boost, microphone
 * volume, the live dBFS level and noise-floor calibration. Readings come in through
 * MusicModeManager's MicSettingsChanged events and the audio-input preference, and user changes go
 * out to MediaController. Calibration runs as a timer chain. CalibrateNoiseFloor starts it, a
 * 10-second timer stops it and shows the completion text, and a one-shot 1-second timer restores
 * the idle text and re-enables the button. Incoming dBFS values are kept only between StartDBFS
 * and StopDBFS. The timers are System.Timers.Timer with no SynchronizingObject, so their handlers
 * run on thread-pool threads.
 */
using RealPresenceDesktop.Model.MediaControl;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.MusicMode;
using System.Timers;
using RealPresenceDesktop.ViewModel.Setting;
using System.Windows.Threading;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.SideBarInCall
{
    public class MusicViewModel : ViewModelBase
    {
        /// <summary>
        /// Created during type initialization, so the first access to Instance already needs the
        /// media controller and the user preferences to be available.
        /// </summary>
        private static MusicViewModel _instance = new MusicViewModel();
        public static MusicViewModel Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Set by StartDBFS and cleared by StopDBFS. While it is false, incoming dBFS readings are
        /// dropped.
        /// </summary>
        private bool dbfsStarted = false;

        /// <summary>
        /// Boost defaults to a 0–2 range in steps of 1. The midpoint 1 equals min + (max − min) /
        /// 2.
        /// </summary>
        private float micBoost = 1.0f;
        private float micBoostMin = 0f;
        private float micBoostMid = 1f;
        private float micBoostMax = 2f;
        private float micBoostStep = 1f;
        /// <summary>
        /// Stored as a float, but the MicVolume setter truncates to int before storing, so it holds
        /// whole numbers after user edits.
        /// </summary>
        private float micVolume = 0;
        private Timer calibrateTimer;
        private bool _isAECControlEnable = true;
        private bool isCalibrating = false;
        private bool isCalibrateNoiseFloorEnable = true;
        private string calibrateInfo = StringUtils.GetString("RPD_SETTING_MUSIC_MODE_CALIBRATE_NOISE");

        private MusicModeCalibrateInfoColor calibrateInfoFontColor = MusicModeCalibrateInfoColor.Normal;
        private bool isCalibrateInfoVisible = false;
        private bool isBoostValid = true;

        private double musicDBFS;

        /// <summary>
        /// Timer intervals in milliseconds: calibration runs for 10 s, and the completion message
        /// lasts 1 s.
        /// </summary>
        const double CALIBRATE_TIME_SPAN = 10000;
        const double CALIBRATE_COMPLETE_INFO_LASTING = 1000;

        /// <summary>
        /// The setter writes this field, but the CurrentAudioInputName getter reads the name from
        /// the AV panel view model instead.
        /// </summary>
        string currentAudioInputName;

        private MusicViewModel()
        {
            Initialize();
            PreferenceItem preItem = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.AUDIO_INPUT);
            preItem.PreferenceItemChanged += OnAudioInputSettingChanged;
            ModuleContext.Instance.MusicModeManager.MicSettingsChanged
                += MusicModeManager_MicSettingsChanged;
        }

        private void Initialize()
        {
            micVolume = MediaController.Instance().GetAudioMeterMicVol();
            CurrentAudioInputName = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.AUDIO_INPUT).ToString();
        }

        void OnAudioInputSettingChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            Initialize();
            // A new input device invalidates the previous noise-floor calibration, so the text
            // asks the user to calibrate again.
            CalibrateInfo = StringUtils.GetString("RPD_SETTING_MUSIC_MODE_NEEDCALIBRATE");
        }

        public void StartDBFS()
        {
            ModuleContext.Instance.MusicModeManager.StartDBFSMonitor();
            dbfsStarted = true;
        }

        public void StopDBFS()
        {
            ModuleContext.Instance.MusicModeManager.StopDBFSMonitor();
            dbfsStarted = false;
        }

        void MusicModeManager_MicSettingsChanged(object sender, MicSettingsChangedEventArgs e)
        {
            if (dbfsStarted) MusicDBFS = e.NewSettings.DBFS;

            if (micVolume != e.NewSettings.Volume)
            {
                // Writes the field directly rather than the MicVolume setter. This skips the mute
                // check and avoids pushing the value back to MediaController.
                micVolume = e.NewSettings.Volume;
                OnPropertyChanged("MicVolume");
            }
            // Goes through the setter, which moves boost by at most one step. For example, boost 0
            // with an incoming value of 2 becomes 1, and SetMicBoostToMP(1) is called.
            MicBoost = e.NewSettings.BoostValue;
        }

        public void CalibrateNoiseFloor()
        {
            MediaController.Instance().StartCalibrateNoiseFloor();
            // Clearing this flag makes its setter reset CalibrateInfo to the idle text, so the
            // "calibrating" text has to be assigned after this line.
            IsCalibrateNoiseFloorEnable = false;
            IsAECControlEnable = false;
            // The timer and its handler are created once and reused by later calibrations.
            if (calibrateTimer == null)
            {
                calibrateTimer = new Timer(CALIBRATE_TIME_SPAN);
                calibrateTimer.Elapsed += calibrateTimer_Elapsed;
            }
            calibrateTimer.Start();
            IsCalibrating = true;
            CalibrateInfo = StringUtils.GetString("RPD_SETTING_MUSIC_MODE_CALIBRATING");
            CalibrateInfoFontColor = MusicModeCalibrateInfoColor.Normal;
        }

        private void calibrateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // AutoReset is left at its default of true on this timer, so stopping it here keeps
            // calibration from ending again every 10 s.
            calibrateTimer.Stop();
            MediaController.Instance().StopCalibrateNoiseFloor();
            IsCalibrating = false;
            CalibrateInfo = StringUtils.GetString("RPD_SETTING_MUSIC_MODE_CALIBRATE_COMPLETE");
            CalibrateInfoFontColor = MusicModeCalibrateInfoColor.Complete;

            // A fresh one-shot timer is created on each completion. It keeps the completion text
            // up for 1 s before the idle state returns.
            Timer completeTimer = new Timer(CALIBRATE_COMPLETE_INFO_LASTING);
            completeTimer.Elapsed += completeTimer_Elapsed;
            completeTimer.AutoReset = false;
            completeTimer.Start();

            // Echo-cancellation control is re-enabled right away, while the calibrate button waits
            // for the 1-second timer.
            IsAECControlEnable = true;
        }

        private void completeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Timer completeTimer = sender as Timer;
            if (completeTimer != null)
            {
                completeTimer.Stop();
            }
            // Setting the flag to true does not change CalibrateInfo in its setter, so the next
            // line restores the idle text explicitly.
            IsCalibrateNoiseFloorEnable = true;
            CalibrateInfo = StringUtils.GetString("RPD_SETTING_MUSIC_MODE_CALIBRATE_NOISE");
        }


        public double MusicDBFS
        {
            get
            {
                return musicDBFS;
            }
            set
            {
                if (musicDBFS != value)
                {
                    musicDBFS = value;
                    OnPropertyChanged("MusicDBFS");
                }
            }
        }

        public float MicBoost
        {
            get
            {
                return micBoost;
            }

            set
            {
                // Any requested value moves boost only one micBoostStep toward it. For example, at
                // 1 with step 1, a request of 0.4 gives 0, and a request of 1.6 gives 2.
                if (micBoost != value)
                {
                    if (micBoost < value)
                    {
                        micBoost += micBoostStep;
                        // The cast truncates, so fractional boost levels reach the media pipeline
                        // rounded toward zero.
                        MediaController.Instance().SetMicBoostToMP((int)(micBoost));
                    }
                    else if (micBoost > value)
                    {
                        micBoost -= micBoostStep;
                        MediaController.Instance().SetMicBoostToMP((int)(micBoost));
                    }

                    // Any boost change marks the calibration as stale and shows it in the
                    // re-calibrate colour.
                    CalibrateInfo = StringUtils.GetString("RPD_SETTING_MUSIC_MODE_NEEDCALIBRATE");
                    CalibrateInfoFontColor = MusicModeCalibrateInfoColor.NeedReCalibrate;
                    OnPropertyChanged("MicBoost");
                }
            }
        }

        public float MicBoostMin
        {
            get
            {
                return micBoostMin;
            }
            set
            {
                if (micBoostMin != value)
                {
                    micBoostMin = value;
                    // Keeps the midpoint centred. For example, with max 2, raising min to 1 gives
                    // mid 1.5.
                    MicBoostMid = MicBoostMin + (MicBoostMax - MicBoostMin) / 2;
                    OnPropertyChanged("MicBoostMin");
                }
            }
        }

        public float MicBoostMid
        {
            get
            {
                return micBoostMid;
            }
            set
            {
                if (micBoostMid != value)
                {
                    micBoostMid = value;
                    OnPropertyChanged("MicBoostMid");
                }
            }
        }

        public float MicBoostMax
        {
            get
            {
                return micBoostMax;
            }
            set
            {
                if (micBoostMax != value)
                {
                    micBoostMax = value;
                    MicBoostMid = MicBoostMin + (MicBoostMax - MicBoostMin) / 2; ;
                    OnPropertyChanged("MicBoostMax");
                }
            }
        }

        public float MicBoostStep
        {
            get
            {
                return micBoostStep;
            }
            set
            {
                if (micBoostStep != value)
                {
                    micBoostStep = value;
                    OnPropertyChanged("MicBoostStep");
                }
            }
        }
        public float MicVolume
        {
            get
            {
                return micVolume;
            }
            set
            {
                // Hard-casts the settings window's DataContext. While audio input is muted, volume
                // changes are ignored and no notification is raised.
                AVPanelViewModel vm = ((SettingsViewModel)ViewUtils.WPFWindow().settingPanel.DataContext).AVPanelVM;
                if (vm != null)
                {
                    if (vm.AudioInputMuted)
                        return;
                }
                // The stored value is truncated. For example, 37.6 stores 37, so assigning 37.6
                // again still counts as a change and is pushed again.
                if (micVolume != value)
                {
                    micVolume = (int)value;
                    MediaController.Instance().SetAudioMeterMicVol((int)value);
                    // The "needs calibration" text is shown only when calibration is idle, so it
                    // does not replace the calibrating or completion messages.
                    if(IsCalibrateNoiseFloorEnable)CalibrateInfo = StringUtils.GetString("RPD_SETTING_MUSIC_MODE_NEEDCALIBRATE");
                    OnPropertyChanged("MicVolume");
                }
            }
        }

        public bool IsAECControlEnable
        {
            get
            {
                return _isAECControlEnable;
            }
            set
            {
                if (_isAECControlEnable != value)
                {
                    _isAECControlEnable = value;
                    OnPropertyChanged("IsAECControlEnable");
                }
            }
        }

        public bool IsCalibrating
        {
            get
            {
                return isCalibrating;
            }
            set
            {
                if (isCalibrating != value)
                {
                    isCalibrating = value;
                    OnPropertyChanged("IsCalibrating");
                }
            }
        }

        public string CurrentAudioInputName
        {
            get
            {
                // Returns an empty string when the settings panel has no AV panel view model.
                AVPanelViewModel vm = ((SettingsViewModel)ViewUtils.WPFWindow().settingPanel.DataContext).AVPanelVM;
                if (vm != null)
                    return vm.AudioInput.name;
                else return string.Empty;
            }
            set
            {
                if (currentAudioInputName != value)
                {
                    currentAudioInputName = value;
                    OnPropertyChanged("CurrentAudioInputName");
                }
            }
        }

        public bool IsCalibrateNoiseFloorEnable
        {
            get
            {
                return isCalibrateNoiseFloorEnable;
            }
            set
            {
                if (isCalibrateNoiseFloorEnable != value)
                {
                    isCalibrateNoiseFloorEnable = value;
                    // Turning calibration off always resets the message to the idle text, so
                    // callers that need other text must set CalibrateInfo afterwards.
                    if (!isCalibrateNoiseFloorEnable) CalibrateInfo = StringUtils.GetString("RPD_SETTING_MUSIC_MODE_CALIBRATE_NOISE");
                    OnPropertyChanged("IsCalibrateNoiseFloorEnable");
                }
            }
        }

        public string CalibrateInfo
        {
            get
            {
                return calibrateInfo;
            }
            set
            {
                if (calibrateInfo != value)
                {
                    calibrateInfo = value;
                    OnPropertyChanged("CalibrateInfo");
                }

            }
        }

        public MusicModeCalibrateInfoColor CalibrateInfoFontColor
        {
            get
            {
                return calibrateInfoFontColor;
            }
            set
            {
                if (calibrateInfoFontColor != value)
                {
                    calibrateInfoFontColor = value;
                    OnPropertyChanged("CalibrateInfoFontColor");
                }
            }
        }

        public bool IsCalibrateInfoVisible
        {
            get
            {
                return isCalibrateInfoVisible;
            }
            set
            {
                if (isCalibrateInfoVisible != value)
                {
                    isCalibrateInfoVisible = value;
                    OnPropertyChanged("IsCalibrateInfoVisible");
                }
            }
        }

        public bool IsBoostValid
        {
            get
            {
                return isBoostValid;
            }
            set
            {
                if (isBoostValid != value)
                {
                    isBoostValid = value;
                    OnPropertyChanged("IsBoostValid");
                }
            }
        }
    }
}
