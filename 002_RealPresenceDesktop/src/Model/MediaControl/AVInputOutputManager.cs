/*
 * Keeps the application's lists of camera, microphone and speaker devices from the media engine,
 * checks the stored device preferences against those lists, and sends the chosen devices to the
 * engine. Initialize drives startup: it loads and Base64-decodes the device lists, rewrites each
 * stored choice that is not available to the auto-select value, applies the video and alert-output
 * choices, and only then subscribes to preference and device-change events. After that, hot-plug
 * events from the media event dispatcher replace the lists, record the device that appeared or
 * vanished in the NewXxx and HasNewXxx properties, and re-run the preference check. Mute and
 * echo-cancellation status events from the dispatcher are copied into properties and re-raised to
 * this class's own subscribers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.MediaControl
{
    /// <summary>
    /// Implements the retriever interface with device arrays that stay null until
    /// GetAvailableAvInputs runs, and raises its three events from the dispatcher callbacks handled
    /// below.
    /// </summary>
    public class AVInputOutputManager : IAvailableAvInputOutputRetriever
    {
        /// <summary>
        /// Static, so all instances share it; only OnVideoInputChanged sets it, to the first known
        /// video device missing from a new list of the same or smaller size, and nothing here
        /// clears it.
        /// </summary>
        public static VideoInputDevice plugoutDevice = null;

        #region IAvailableAvInputOutputRetriever Members

        /// <summary>
        /// Raised with AllIOSources after a full refresh, and with a single list type after each
        /// hot-plug change.
        /// </summary>
        public event EventHandler<AvailableIOSourceChangedEventArgs> AvailableIOSourceChanged;

        /// <summary>
        /// Raised again from SystemMutedStatusChanged after the matching mute property has been
        /// updated.
        /// </summary>
        public event EventHandler<AVMuteStatusChangedEventArgs> AVMuteStatusChanged;

        public event EventHandler<AVAecStatusChangedEventArgs> AVAecStatusChanged;

        #endregion

        #region Fields
        /// <summary>
        /// Written into both id and name of a device to tell the engine that no source is selected;
        /// used when video is muted or when auto-select finds no device.
        /// </summary>
        private readonly string _noSource = "none";
        /// <summary>
        /// Stored as both id and name to mean auto-select; the Set...ByPreference methods replace
        /// it with the first device of the current list, and the Adjust methods fall back to it
        /// when the stored device is not available.
        /// </summary>
        private readonly string _autoSelectSource = "AUTO";

        private IMediaEngine _mediaEngine;
        private IMediaEventDispatcher _mediaEventDispatcher;
        private ISettingRetriever _settingRetriever;
        private IPreferenceStoreManager _preferenceStoreManager;

        /// <summary>
        /// Each array holds what the engine or the latest change event reported; while an array is
        /// null, its hot-plug handler ignores change events.
        /// </summary>
        private VideoInputDevice[] _videoInputs;
        private AudioInputDevice[] _audioInputs;
        private AudioOutputDevice[] _audioOutputs;

        /// <summary>
        /// Copies of the system mute state, updated only by SystemMutedStatusChanged.
        /// </summary>
        private bool _audioInputMuted = false;
        private bool _audioOutputMuted = false;

        /// <summary>
        /// Devices most recently added or removed, as found by the hot-plug handlers; each keeps
        /// its last value until a later change overwrites it.
        /// </summary>
        private VideoInputDevice newVideoInput;
        /// <summary>
        /// Set by SetVideoInputByPreference to the device it sends to the engine, which is the
        /// 'none' device when video is muted.
        /// </summary>
        private VideoInputDevice curSelVideoInput;
        private AudioInputDevice newAudioInput;
        private AudioOutputDevice newAudioOutput;
        /// <summary>
        /// Last value reported by the static DeviceUtils event; Initialize reads it to decide
        /// whether to start the camera.
        /// </summary>
        private DeviceUtils.CameraStartupCondition cameraStartupCondition;
        #endregion

        #region Constructor
        /// <summary>
        /// Only stores the collaborators and subscribes to the static camera-startup event; no
        /// device is queried until Initialize. Because the event is static, the subscription keeps
        /// this instance reachable for as long as the handler stays attached.
        /// </summary>
        public AVInputOutputManager(IMediaEngine mediaEngine, IMediaEventDispatcher mediaEventDispatcher, ISettingRetriever settingRetriever, IPreferenceStoreManager storeManager)
        {
            _mediaEngine = mediaEngine;
            _mediaEventDispatcher = mediaEventDispatcher;
            _settingRetriever = settingRetriever;
            _preferenceStoreManager = storeManager;

            DeviceUtils.CameraStartupConditionChanged -= new EventHandler<DeviceUtils.CameraStartupConditionEventArgs>(DeviceUtils_CameraStartupConditionChanged);
            DeviceUtils.CameraStartupConditionChanged += new EventHandler<DeviceUtils.CameraStartupConditionEventArgs>(DeviceUtils_CameraStartupConditionChanged);
        }
        #endregion

        #region Event Handling

        private void DeviceUtils_CameraStartupConditionChanged(object sender, DeviceUtils.CameraStartupConditionEventArgs e)
        {
            cameraStartupCondition = e.StartupCondition;
        }

        /// <summary>
        /// Calls the handler only when something is subscribed, and always passes this instance as
        /// sender.
        /// </summary>
        private void OnPropertyChanged<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region Properties
        public VideoInputDevice[] VideoInputs
        {
            get { return _videoInputs; }
        }

        public AudioInputDevice[] AudioInputs
        {
            get { return _audioInputs; }
        }

        public AudioOutputDevice[] AudioOutputs
        {
            get { return _audioOutputs; }
        }

        /// <summary>
        /// The mute setters raise no event themselves; SystemMutedStatusChanged announces the
        /// change through AVMuteStatusChanged after setting them.
        /// </summary>
        public bool AudioInputMuted
        {
            get { return _audioInputMuted; }
            set
            {
                if (value != _audioInputMuted)
                {
                    _audioInputMuted = value;
                }
            }
        }

        public bool AudioOutputMuted
        {
            get { return _audioOutputMuted; }
            set
            {
                if (value != _audioOutputMuted)
                {
                    _audioOutputMuted = value;
                }
            }
        }

        public VideoInputDevice NewVideoInput
        {
            get { return newVideoInput; }
            set
            {
                if (value != newVideoInput)
                {
                    newVideoInput = value;
                }
            }
        }

        public VideoInputDevice CurSelVideoInput
        {
            get { return curSelVideoInput; }
            set
            {
                if (value != curSelVideoInput)
                {
                    curSelVideoInput = value;
                }
            }
        }
        public AudioInputDevice NewAudioInput
        {
            get { return newAudioInput; }
            set
            {
                if (value != newAudioInput)
                {
                    newAudioInput = value;
                }
            }
        }
        public AudioOutputDevice NewAudioOutput
        {
            get { return newAudioOutput; }
            set
            {
                if (value != newAudioOutput)
                {
                    newAudioOutput = value;
                }
            }
        }
        /// <summary>
        /// The HasNew flags start at -1. The hot-plug handlers set 1 when a list grew and 0 when it
        /// shrank; for video, a list of equal length also gives 0.
        /// </summary>
        private int hasNewVideoInput = -1;
        public int HasNewVideoInput
        {
            get { return hasNewVideoInput; }
            set
            {
                if (value != hasNewVideoInput)
                {
                    hasNewVideoInput = value;
                }
            }
        }

        /// <summary>
        /// A shrinking audio input list also sets HasNewAudioOutput to 2, and a shrinking output
        /// list sets HasNewAudioInput to 2.
        /// </summary>
        private int hasNewAudioInput = -1;
        public int HasNewAudioInput
        {
            get { return hasNewAudioInput; }
            set
            {
                if (value != hasNewAudioInput)
                {
                    hasNewAudioInput = value;
                }
            }
        }
        private int hasNewAudioOutput = -1;
        public int HasNewAudioOutput
        {
            get { return hasNewAudioOutput; }
            set
            {
                if (value != hasNewAudioOutput)
                {
                    hasNewAudioOutput = value;
                }
            }
        }
      
        #endregion

        #region Methods
        /// <summary>
        /// Always returns true. The order matters: the arrays must be filled before the Adjust
        /// calls check preferences against them. The stored values must be checked, and VIDEO_MUTE
        /// ensured, before SetVideoInputByPreference reads them. The change handlers are attached
        /// last, so on a first call the ChangeValueAndNotify calls made by the Adjust steps don't
        /// reach the handlers added in ObserveSettings. The audio input and output preferences are
        /// only checked here; they are not sent to the engine.
        /// </summary>
        public bool Initialize()
        {
            GetAvailableAvInputs();
            ObserveAVMuteStatusChange();

            // Observe the user preference settings, and adjust the settings according to the available AV inputs/outputs retrieved
            AdjustIoSettingByAvailableSource(PreferenceKey.AUDIO_INPUT, _audioInputs);
            AdjustIoSettingByAvailableSource(PreferenceKey.AUDIO_OUTPUT, _audioOutputs);
            AdjustIoSettingByAvailableSource(PreferenceKey.VIDEO_INPUT, _videoInputs);
            // The alert output is checked against the same output list as the main audio output.
            AdjustIoSettingByAvailableSource(PreferenceKey.ALERT_AUDIO_OUTPUT, _audioOutputs);
            // Adds VIDEO_MUTE as false only when no such item exists, because
            // SetVideoInputByPreference parses it with bool.Parse.
            AdjustVideoMuteSetting();

            //Set the video input/output according to the values in user preference settings
            SetVideoInputByPreference();
            SetAlertAudioOutputByPreference();

            ObserveSettings();
            ObserveIOSourceChange();

            // Starts the camera and refreshes the local preview unless the last reported startup
            // condition is LocalVideoHided or NoNeedToStart.
            switch (cameraStartupCondition)
            {
                case DeviceUtils.CameraStartupCondition.LocalVideoHided:
                case DeviceUtils.CameraStartupCondition.NoNeedToStart:
                    break;
                default:
                    DeviceUtils.StartCamera();
                    MediaController.Instance().RefreshLocalPreviewByCachedWindowInfo();
                    break;
            }
            return true;
        }

        #region Event Handling
        /// <summary>
        /// The video input and video mute items both go to OnVideoInputSettingChanged, because
        /// SetVideoInputByPreference combines the two values. GetPreferenceItem must return an item
        /// for every key here; Initialize's Adjust calls and AdjustVideoMuteSetting add the items
        /// that are missing.
        /// </summary>
        private void ObserveSettings()
        {
            PreferenceItem item = _settingRetriever.GetPreferenceItem(PreferenceKey.VIDEO_INPUT);
            item.PreferenceItemChanged += OnVideoInputSettingChanged;

            item = _settingRetriever.GetPreferenceItem(PreferenceKey.VIDEO_MUTE);
            item.PreferenceItemChanged += OnVideoInputSettingChanged;

            item = _settingRetriever.GetPreferenceItem(PreferenceKey.AUDIO_INPUT);
            item.PreferenceItemChanged += OnAudioInputSettingChanged;

            item = _settingRetriever.GetPreferenceItem(PreferenceKey.AUDIO_OUTPUT);
            item.PreferenceItemChanged += OnAudioOutputSettingChanged;

            item = _settingRetriever.GetPreferenceItem(PreferenceKey.ALERT_AUDIO_OUTPUT);
            item.PreferenceItemChanged += OnAlertAudioOutputSettingChanged;
        }

        /// <summary>
        /// This class sees device-list changes only from the point this runs.
        /// </summary>
        private void ObserveIOSourceChange()
        {
            _mediaEventDispatcher.AudioInputChanged += OnAudioInputChanged;
            _mediaEventDispatcher.VideoInputChanged += OnVideoInputChanged;
            _mediaEventDispatcher.AudioOutputChanged += OnAudioOutputChanged;
        }

        /// <summary>
        /// Removing each handler before adding it keeps a single subscription for this instance,
        /// even if this method runs more than once.
        /// </summary>
        private void ObserveAVMuteStatusChange()
        {
            LogManager.Debug("AVInputOutputManager::ObserveAVMuteStatusChange start");


            _mediaEventDispatcher.SystemMutedStatusChanged -= new EventHandler<SystemMuteStatusChangedEventArgs>(SystemMutedStatusChanged);
            _mediaEventDispatcher.SystemMutedStatusChanged += new EventHandler<SystemMuteStatusChangedEventArgs>(SystemMutedStatusChanged);

            _mediaEventDispatcher.AECStatusChanged -= new EventHandler<AECStatusChangedEventArgs>(AECStatusChanged);
            _mediaEventDispatcher.AECStatusChanged += new EventHandler<AECStatusChangedEventArgs>(AECStatusChanged);

            LogManager.Debug("AVInputOutputManager::ObserveAVMuteStatusChange end");
        }

        #endregion

        /// <summary>
        /// Get all the available AV inputs/outputs
        /// </summary>
        public void GetAvailableAvInputs()
        {
            // Replaces all three arrays with fresh engine lists, decodes them in place, and then
            // raises AvailableIOSourceChanged with AllIOSources. It does not re-run the preference
            // check; Initialize does that right after.
            _audioInputs = _mediaEngine.GetAudioInputs();
            _videoInputs = _mediaEngine.GetVideoInputs();
            _audioOutputs = _mediaEngine.GetAudioOutputs();
            //DecodeAvIoName
            DecodeAvIoName(_audioInputs);
            DecodeAvIoName(_videoInputs);
            DecodeAvIoName(_audioOutputs);

            OnPropertyChanged(AvailableIOSourceChanged, new AvailableIOSourceChangedEventArgs(IOSourceType.AllIOSources));
        }

        /// <summary>
        /// Unify the av io name from Base64 string
        /// </summary>
        /// <param name="ios"></param>
        private void DecodeAvIoName(VideoInputDevice[] ios)
        {
            // For video devices both name and id are decoded in place, while the audio overloads
            // below decode only the name. A null array is left as it is.
            if (ios != null)
            {
                for (int i = 0; i < ios.Count(); i++)
                {

                    ios[i].name = Base64Encoder.Decode(ios[i].name);//decode

                    ios[i].id = Base64Encoder.Decode(ios[i].id);
                }
            }
        }

        private void DecodeAvIoName(AudioInputDevice[] ios)
        {
            if (ios != null)
            {
                for (int i = 0; i < ios.Count(); i++)
                {

                    ios[i].name = Base64Encoder.Decode(ios[i].name);//decode
                }
            }
        }

        private void DecodeAvIoName(AudioOutputDevice[] ios)
        {
            if (ios != null)
            {
                for (int i = 0; i < ios.Count(); i++)
                {

                    ios[i].name = Base64Encoder.Decode(ios[i].name);//decode
                }
            }
        }

        /// <summary>
        /// Get the video input/output setting from PreferenceStoreManager and call the MediaEngine to set the corresponding source.
        /// </summary>
        public void SetVideoInputByPreference()
        {
            // The preference holds a serialized VideoInputDevice. If it can't be deserialized, the
            // method returns without calling the engine or changing CurSelVideoInput.
            string strInput = _settingRetriever.GetPreferenceValue(PreferenceKey.VIDEO_INPUT);
            string strVideoMute = _settingRetriever.GetPreferenceValue(PreferenceKey.VIDEO_MUTE);

            //deserialize input setting
            object obj = null;
            Util.DeserializeStrToObj(strInput, out obj);
            VideoInputDevice vidDevice = (VideoInputDevice)obj;

            if (vidDevice == null)
            {
                LogManager.Debug("De-serialize string to VideoInputDevice object failed!");
                return;
            }

            // Mute takes priority over the stored device. For example, with VIDEO_MUTE set to True
            // and a camera stored, the engine receives id 'none' and name 'none'.
            if (bool.Parse(strVideoMute))
            {
                vidDevice.id = _noSource;
                vidDevice.name = _noSource;
            }
            else
            {
                //if auto select is chosen, use the most recent available input
                if (vidDevice.name.Equals(_autoSelectSource))
                {
                    // Auto-select resolves to the first entry of the current list, or to 'none'
                    // when the list is null or empty; the resolved device is not written back to
                    // the preference.
                    if (_videoInputs != null && _videoInputs.Length > 0)
                    {
                        vidDevice = _videoInputs[0];
                    }
                    else
                    {
                        vidDevice.id = _noSource;
                        vidDevice.name = _noSource;
                    }
                }
            }
            // CurSelVideoInput records whatever was sent, including the 'none' device.
            _mediaEngine.SetVideoInput(vidDevice);
            CurSelVideoInput = vidDevice;
        }

        /// <summary>
        /// Sends the given device straight to the engine without reading preferences or updating
        /// CurSelVideoInput; device must not be null, because its name is logged.
        /// </summary>
        public void SetVideoInputByDevice(VideoInputDevice device)
        {
            _mediaEngine.SetVideoInput(device);
            LogManager.Debug("_mediaEngine.SetVideoInput: " + device.name);
        }

        public void SetAudioInputByPreference()
        {
            // Resolves the same way as the video input, but with no mute step.
            // OnAudioInputSettingChanged calls it only while the first call session is dialing or
            // connected.
            string strInput = _settingRetriever.GetPreferenceValue(PreferenceKey.AUDIO_INPUT);

            //deserialize input setting
            object obj = null;
            Util.DeserializeStrToObj(strInput, out obj);
            AudioInputDevice audDevice = (AudioInputDevice)obj;

            if (audDevice == null)
            {
                LogManager.Debug("De-serialize string to AudioInputDevice object failed!");
                return;
            }

            //if auto select is chosen, use the most recent available input
            if (audDevice.name.Equals(_autoSelectSource))
            {
                if (_audioInputs != null && _audioInputs.Length > 0)
                {
                    audDevice = _audioInputs[0];
                }
                else
                {
                    audDevice.id = _noSource;
                    audDevice.name = _noSource;
                }
            }

            _mediaEngine.SetAudioInput(audDevice);
        }

        public void SetAudioOutputByPreference()
        {
            // Same resolution for the main output. Besides its setting-change handler,
            // OnAudioOutputChanged calls it when the stored output is auto-select and a call is
            // active.
            string strOutput = _settingRetriever.GetPreferenceValue(PreferenceKey.AUDIO_OUTPUT);

            //deserialize input setting
            object obj = null;
            Util.DeserializeStrToObj(strOutput, out obj);
            AudioOutputDevice audDevice = (AudioOutputDevice)obj;

            if (audDevice == null)
            {
                LogManager.Debug("De-serialize string to AudioOutputDevice object failed!");
                return;
            }

            //if auto select is chosen, use the most recent available output
            if (audDevice.name.Equals(_autoSelectSource))
            {
                if (_audioOutputs != null && _audioOutputs.Length > 0)
                {
                    audDevice = _audioOutputs[0];
                }
                else
                {
                    audDevice.id = _noSource;
                    audDevice.name = _noSource;
                }
            }

            _mediaEngine.SetAudioOutput(audDevice);
        }

        private void SetAlertAudioOutputByPreference()
        {
            // Applied at startup and on every change of the alert output preference, whatever the
            // call state, through the engine's separate alert-output setter.
            string strOutput = _settingRetriever.GetPreferenceValue(PreferenceKey.ALERT_AUDIO_OUTPUT);

            //deserialize input setting
            object obj = null;
            Util.DeserializeStrToObj(strOutput, out obj);
            AudioOutputDevice audDevice = (AudioOutputDevice)obj;

            if (audDevice == null)
            {
                LogManager.Debug("De-serialize string to alert AudioOutputDevice object failed!");
                return;
            }

            //if auto select is chosen, use the most recent available output
            if (audDevice.name.Equals(_autoSelectSource))
            {
                if (_audioOutputs != null && _audioOutputs.Length > 0)
                {
                    audDevice = _audioOutputs[0];
                }
                else
                {
                    audDevice.id = _noSource;
                    audDevice.name = _noSource;
                }
            }

            _mediaEngine.SetAlertAudioOutput(audDevice);
        }

        private void AdjustVideoMuteSetting()
        {
            // Only creates the item when it is missing; an existing value is left unchanged,
            // whatever it is.
            PreferenceItem item = _settingRetriever.GetPreferenceItem(PreferenceKey.VIDEO_MUTE);
            if (item == null)
            {
                PreferenceItem newItem = new PreferenceItem(PreferenceKey.VIDEO_MUTE, bool.FalseString);
                _preferenceStoreManager.AddPreferenceItem(newItem);
            }
        }

        private void AdjustIoSettingByAvailableSource(PreferenceKey key, AudioInputDevice[] ios)
        {
            // Checks one stored device preference against the given list and always writes a value
            // back. The stored device is kept if its name contains the name of any listed device,
            // or if it is auto-select and the list is not null; otherwise the preference becomes
            // auto-select. For example, a stored 'USB Mic (2)' with 'USB Mic' listed is kept,
            // while a stored 'Headset' with only 'Speakers' listed becomes AUTO/AUTO.
            PreferenceItem item = _settingRetriever.GetPreferenceItem(key);

            //deserialize the source from preference settings
            object obj = null;
            if (item != null)
                Util.DeserializeStrToObj(item.Value, out obj);
            AudioInputDevice streamedIo = (AudioInputDevice)obj;

            //check whether the source is in the available source list retrieved
            AudioInputDevice targetIo = null;

            bool bFound = false;
            if (streamedIo != null && ios != null)
            {
                foreach (AudioInputDevice io in ios)
                {
                    if (streamedIo.name.Contains(io.name))
                    {
                        bFound = true;
                        break;
                    }
                }
            }

            // A null list turns even a stored auto-select into a new AUTO device. An empty list
            // keeps only a stored auto-select.
            if (item != null && ios != null && streamedIo != null && (bFound || streamedIo.name.Equals(_autoSelectSource)))// check auto-select
            {
                //if found, use the streamed source for the setting;
                targetIo = streamedIo;
            }
            else
            {
                //if not set to auto-select.
                targetIo = new AudioInputDevice();
                targetIo.id = _autoSelectSource;
                targetIo.name = _autoSelectSource;
            }

            //re-serialize the source and save it to pref
            string newValue;
            // A kept device is serialized again too, so an existing item always goes through
            // ChangeValueAndNotify; a missing item is created through the store manager instead.
            Util.SerializeObjToStr(targetIo, out newValue);

            if (item == null)
            {
                item = new PreferenceItem(key, newValue);
                _preferenceStoreManager.AddPreferenceItem(item);
            }
            else
            {
                item.ChangeValueAndNotify(newValue, null);
            }
        }

        private void AdjustIoSettingByAvailableSource(PreferenceKey key, AudioOutputDevice[] ios)
        {
            // Output version of the check above; the same rules apply to AUDIO_OUTPUT and
            // ALERT_AUDIO_OUTPUT, each checked against the output list.
            PreferenceItem item = _settingRetriever.GetPreferenceItem(key);

            //deserialize the source from preference settings
            object obj = null;
            if (item != null)
                Util.DeserializeStrToObj(item.Value, out obj);
            AudioOutputDevice streamedIo = (AudioOutputDevice)obj;

            //check whether the source is in the available source list retrieved
            AudioOutputDevice targetIo = null;

            bool bFound = false;
            if (streamedIo != null && ios != null)
            {
                foreach (AudioOutputDevice io in ios)
                {
                    if (streamedIo.name.Contains(io.name))
                    {
                        bFound = true;
                        break;
                    }
                }
            }

            if (item != null && ios != null && streamedIo != null && (bFound || streamedIo.name.Equals(_autoSelectSource)))// check auto-select
            {
                //if found, use the streamed source for the setting;
                targetIo = streamedIo;
            }
            else
            {
                //if not set to auto-select.
                targetIo = new AudioOutputDevice();
                targetIo.id = _autoSelectSource;
                targetIo.name = _autoSelectSource;
            }

            //re-serialize the source and save it to pref
            string newValue;
            Util.SerializeObjToStr(targetIo, out newValue);

            if (item == null)
            {
                item = new PreferenceItem(key, newValue);
                _preferenceStoreManager.AddPreferenceItem(item);
            }
            else
            {
                item.ChangeValueAndNotify(newValue, null);
            }
        }

        private void AdjustIoSettingByAvailableSource(PreferenceKey key, VideoInputDevice[] ios)
        {
            // Video version; like the audio versions it matches on name only, even though video
            // ids are decoded as well.
            PreferenceItem item = _settingRetriever.GetPreferenceItem(key);

            //deserialize the source from preference settings
            object obj = null;
            if (item != null)
                Util.DeserializeStrToObj(item.Value, out obj);
            VideoInputDevice streamedIo = (VideoInputDevice)obj;

            //check whether the source is in the available source list retrieved
            VideoInputDevice targetIo = null;

            bool bFound = false;
            if (streamedIo != null && ios != null)
            {
                foreach (VideoInputDevice io in ios)
                {
                    if (streamedIo.name.Contains(io.name))
                    {
                        bFound = true;
                        break;
                    }
                }
            }

            if (item != null && ios != null && streamedIo != null && (bFound || streamedIo.name.Equals(_autoSelectSource)))
            {
                //if found, use the streamed source for the setting;
                targetIo = streamedIo;
            }
            else
            {
                //if not set to auto-select.
                targetIo = new VideoInputDevice();
                targetIo.id = _autoSelectSource;
                targetIo.name = _autoSelectSource;
            }

            //re-serialize the source and save it to pref
            string newValue;
            Util.SerializeObjToStr(targetIo, out newValue);

            if (item == null)
            {
                item = new PreferenceItem(key, newValue);
                _preferenceStoreManager.AddPreferenceItem(item);
            }
            else
            {
                item.ChangeValueAndNotify(newValue, null);
            }
        }

        #region Eventys Handlers
        /// <summary>
        /// Runs for both video input and video mute changes, and applies the combined result
        /// straight away, whatever the call state.
        /// </summary>
        private void OnVideoInputSettingChanged(object sender, PreferenceValueChangedEventArgs args)
        {
            SetVideoInputByPreference();
        }

        private void OnAudioInputSettingChanged(object sender, PreferenceValueChangedEventArgs args)
        {
            // Only the first call session is checked. Outside a dialing or connected call, the new
            // audio input stays in the preference and is not sent to the engine here.
            if (ModuleContext.Instance.CallManager.callSessions.Count > 0
                && (ModuleContext.Instance.CallManager.callSessions[0].callStatus == Model.Call.CallStatus.dialPending
                || ModuleContext.Instance.CallManager.callSessions[0].callStatus == Model.Call.CallStatus.connected)
                )
            {
                SetAudioInputByPreference();
            }
        }

        private void OnAudioOutputSettingChanged(object sender, PreferenceValueChangedEventArgs args)
        {
            // Same call-state rule as the audio input: outside an active first session the output
            // choice is only stored.
            if (ModuleContext.Instance.CallManager.callSessions.Count > 0
                && (ModuleContext.Instance.CallManager.callSessions[0].callStatus == Model.Call.CallStatus.dialPending
                || ModuleContext.Instance.CallManager.callSessions[0].callStatus == Model.Call.CallStatus.connected)
                )
            {
                SetAudioOutputByPreference();
            }
        }

        private void OnAlertAudioOutputSettingChanged(object sender, PreferenceValueChangedEventArgs args)
        {
            SetAlertAudioOutputByPreference();
        }

        /// <summary>
        /// Handles a hot-plug change to the video device list. Nothing happens if the event carries
        /// no list or the initial list was never loaded. The new list is copied and decoded before
        /// its ids are compared with the current list.
        /// </summary>
        private void OnVideoInputChanged(object sender, VideoSourceChangedEventArgs args)
        {
			if (args.NewSources == null)
			{
				//no need to notify, or there's nothing here
                return;
            }
            if (_videoInputs == null)
            {
                return;
            }
            // When the list grew, the first new device whose id is not in the current list becomes
            // NewVideoInput. For example, current ids [A, B] and new ids [A, B, C] give C, and
            // HasNewVideoInput becomes 1.
            if (args.NewSources.Length > _videoInputs.Length)
            {
                VideoInputDevice[] tempvideoInputs = new VideoInputDevice[args.NewSources.Length];
                args.NewSources.CopyTo(tempvideoInputs, 0);
                DecodeAvIoName(tempvideoInputs);
                if (tempvideoInputs.SkipWhile(x => _videoInputs.Any(y => y.id == x.id)).Count() > 0)
                {
                    NewVideoInput = tempvideoInputs.SkipWhile(x => _videoInputs.Any(y => y.id == x.id)).First();
                }
                HasNewVideoInput = 1;
            }
            else
            {
                // When the size is the same or smaller, the first current device whose id is
                // missing from the new list becomes NewVideoInput and plugoutDevice. With current
                // [A, B, C] and new [A, C], B is chosen; HasNewVideoInput becomes 0 even when
                // nothing was removed.
                VideoInputDevice[] newSources = new VideoInputDevice[args.NewSources.Length];
                args.NewSources.CopyTo(newSources, 0);
                DecodeAvIoName(newSources);
                if (_videoInputs.SkipWhile(x => newSources.Any(y => y.id == x.id)).Count() >0)
                {
                    NewVideoInput = _videoInputs.SkipWhile(x => newSources.Any(y => y.id == x.id)).First();
                    LogManager.Info("record newvideoinput --- " + NewVideoInput.name);
                    plugoutDevice = NewVideoInput;
                }
                HasNewVideoInput = 0;
            }
            // The event's array replaces the stored list before listeners are told and before the
            // preference is checked, so both see the new list.
            _videoInputs = args.NewSources;
            OnPropertyChanged(AvailableIOSourceChanged, new AvailableIOSourceChangedEventArgs(IOSourceType.VideoInputs));

            AdjustIoSettingByAvailableSource(PreferenceKey.VIDEO_INPUT, _videoInputs);

            string strinput = _settingRetriever.GetPreferenceValue(PreferenceKey.VIDEO_INPUT);
            object obj = null;
            Util.DeserializeStrToObj(strinput, out obj);
            VideoInputDevice vidDevice = (VideoInputDevice)obj;
            string tonename = vidDevice.name;
            if (Util.IsBase64String(tonename)) tonename = Base64Encoder.Decode(tonename);
        }

        /// <summary>
        /// Audio input version of the hot-plug handling, with the same null checks and id
        /// comparisons; audio ids are compared as received, since only names are decoded.
        /// </summary>
        private void OnAudioInputChanged(object sender, AudioInputSourceChangedEventArgs args)
        {
			if (args.NewSources == null)
			{
				//no need to notify, or there's nothing here
                return;
            }
            if (_audioInputs == null)
            {
                return;
            }
            if (args.NewSources.Length > _audioInputs.Length)
            {
                AudioInputDevice[] tempaudioInputs = new AudioInputDevice[args.NewSources.Length];
                args.NewSources.CopyTo(tempaudioInputs, 0);
                DecodeAvIoName(tempaudioInputs);
                if (tempaudioInputs.SkipWhile(x => _audioInputs.Any(y => y.id == x.id)).Count() > 0)
                    NewAudioInput = tempaudioInputs.SkipWhile(x => _audioInputs.Any(y => y.id == x.id)).First();
                HasNewAudioInput = 1;
            }
            else
            {
                // A list of equal size returns before anything is stored, so the list, the flags,
                // the event and the preference all stay unchanged.
                if (args.NewSources.Length == _audioInputs.Length)
                {
                    return;
                }
                AudioInputDevice[] newSources = new AudioInputDevice[args.NewSources.Length];
                args.NewSources.CopyTo(newSources, 0);
                DecodeAvIoName(newSources);
                if (_audioInputs.SkipWhile(x => newSources.Any(y => y.id == x.id)).Count() > 0)
                    NewAudioInput = _audioInputs.SkipWhile(x => newSources.Any(y => y.id == x.id)).First();
                HasNewAudioInput = 0;
                HasNewAudioOutput = 2;
            }
            _audioInputs = args.NewSources;
            OnPropertyChanged(AvailableIOSourceChanged, new AvailableIOSourceChangedEventArgs(IOSourceType.AudioInputs));

            AdjustIoSettingByAvailableSource(PreferenceKey.AUDIO_INPUT, _audioInputs);

            string strinput = _settingRetriever.GetPreferenceValue(PreferenceKey.AUDIO_INPUT);
            object obj = null;
            Util.DeserializeStrToObj(strinput, out obj);
            AudioInputDevice audDevice = (AudioInputDevice)obj;
            string tonename = audDevice.name;
            if (Util.IsBase64String(tonename)) tonename = Base64Encoder.Decode(tonename);
        }

        /// <summary>
        /// Audio output version of the hot-plug handling, with the same growth, shrink and
        /// equal-size cases as the input handler.
        /// </summary>
        private void OnAudioOutputChanged(object sender, AudioOutputSourceChangedEventArgs args)
        {
			if (args.NewSources == null)
			{
				//no need to notify, or there's nothing here
                return;
            }
            if (_audioOutputs == null)
            {
                return;
            }
            if (args.NewSources.Length > _audioOutputs.Length)
            {
                AudioOutputDevice[] tempaudioOutputs = new AudioOutputDevice[args.NewSources.Length];
                args.NewSources.CopyTo(tempaudioOutputs, 0);
                DecodeAvIoName(tempaudioOutputs);
                if (tempaudioOutputs.SkipWhile(x => _audioOutputs.Any(y => y.id == x.id)).Count() > 0)
                    NewAudioOutput = tempaudioOutputs.SkipWhile(x => _audioOutputs.Any(y => y.id == x.id)).First();

                HasNewAudioOutput = 1;

            }
            else
            {

                if (args.NewSources.Length == _audioOutputs.Length)
                {
                    return;
                }

                AudioOutputDevice[] newSources = new AudioOutputDevice[args.NewSources.Length];
                args.NewSources.CopyTo(newSources, 0);
                DecodeAvIoName(newSources);
                if (_audioOutputs.SkipWhile(x => newSources.Any(y => y.id == x.id)).Count() > 0)
                    NewAudioOutput = _audioOutputs.SkipWhile(x => newSources.Any(y => y.id == x.id)).First();
                HasNewAudioOutput = 0;
                HasNewAudioInput = 2;
            }
			_audioOutputs = args.NewSources;
            OnPropertyChanged(AvailableIOSourceChanged, new AvailableIOSourceChangedEventArgs(IOSourceType.AudioOutputs));

            // Only the alert output preference is checked against the new list here.
            AdjustIoSettingByAvailableSource(PreferenceKey.ALERT_AUDIO_OUTPUT, _audioOutputs);

            string strinput = _settingRetriever.GetPreferenceValue(PreferenceKey.AUDIO_OUTPUT);
            object obj = null;
            Util.DeserializeStrToObj(strinput, out obj);
            AudioOutputDevice audDevice = (AudioOutputDevice)obj;
            string tonename = audDevice.name;
            if (Util.IsBase64String(tonename)) tonename = Base64Encoder.Decode(tonename);
            // When the main output preference is auto-select and the first call session is dialing
            // or connected, the output is applied again so that auto-select picks the first device
            // of the new list.
            if (tonename.Equals(_autoSelectSource))
            {
                if (ModuleContext.Instance.CallManager.callSessions.Count > 0
                && (ModuleContext.Instance.CallManager.callSessions[0].callStatus == Model.Call.CallStatus.dialPending
                || ModuleContext.Instance.CallManager.callSessions[0].callStatus == Model.Call.CallStatus.connected)
                )
                {
                    SetAudioOutputByPreference();
                }
            }
            strinput = _settingRetriever.GetPreferenceValue(PreferenceKey.ALERT_AUDIO_OUTPUT);
            obj = null;
            Util.DeserializeStrToObj(strinput, out obj);

            AudioOutputDevice audDevice2 = (AudioOutputDevice)obj;
            string tonename2 = audDevice2.name;
            if (Util.IsBase64String(tonename2)) tonename2 = Base64Encoder.Decode(tonename2);
        }

        /// <summary>
        /// Any device other than MUTE_DEV_AUDIO_IN is treated as the audio output. The property is
        /// updated before the event is raised, so handlers that read AudioInputMuted or
        /// AudioOutputMuted see the new value.
        /// </summary>
        private void SystemMutedStatusChanged(object sender, SystemMuteStatusChangedEventArgs e)
        {
            LogManager.Debug("AVInputOutputManager::SystemMutedStatusChanged start");
            LogManager.Debug("AVInputOutputManager::SystemMutedStatusChanged device : {0} , status changed to : {1}", e.Device, e.Muted);

            if (e.Device == SystemMuteDevice.MUTE_DEV_AUDIO_IN)
            {
                AudioInputMuted = e.Muted;
            }
            else
            {
                AudioOutputMuted = e.Muted;
            }

            OnPropertyChanged(AVMuteStatusChanged, new AVMuteStatusChangedEventArgs(e.Device, e.Muted));

            LogManager.Debug("AVInputOutputManager::SystemMutedStatusChanged end");
        }

        /// <summary>
        /// Passes the dispatcher's echo-cancellation status on unchanged, wrapped in this class's
        /// own event args.
        /// </summary>
        private void AECStatusChanged(object sender, AECStatusChangedEventArgs e)
        {
            OnPropertyChanged(AVAecStatusChanged, new AVAecStatusChangedEventArgs(e.Status));
        }
        #endregion
        #endregion
    }
}
