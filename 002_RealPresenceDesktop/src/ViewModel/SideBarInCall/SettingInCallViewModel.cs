using System;
using System.Collections.ObjectModel;
using RealPresenceDesktop.Model.MediaControl;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.Setting;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ViewModel.SideBarInCall
{
    /// <summary>
    /// The in-call device panel: cameras, microphones and speakers present, and the ones in use.
    /// A device picked here is stored as the preferred one right away, which has the media engine
    /// switch to it during the call.
    /// </summary>
    public class SettingInCallViewModel : ViewModelBase
    {
        private readonly ISettingRetriever _preferenceManager;
        private readonly IAvailableAvInputOutputRetriever _avRetriever;

        private readonly ObservableCollection<VideoInputDevice> _videoInputDevices = new ObservableCollection<VideoInputDevice>();
        private readonly ObservableCollection<AudioInputDevice> _audioInputDevices = new ObservableCollection<AudioInputDevice>();
        private readonly ObservableCollection<AudioOutputDevice> _audioOutputDevices = new ObservableCollection<AudioOutputDevice>();

        private VideoInputDevice _videoInput;
        private AudioInputDevice _audioInput;
        private AudioOutputDevice _audioOutput;

        public SettingInCallViewModel()
            : this(ModuleContext.Instance.UserPreferenceRetriever, ModuleContext.Instance.AvailableAvInputOutputRetriever)
        {
        }

        public SettingInCallViewModel(ISettingRetriever preferenceManager, IAvailableAvInputOutputRetriever avRetriever)
        {
            _preferenceManager = preferenceManager;
            _avRetriever = avRetriever;
            _avRetriever.AvailableIOSourceChanged += OnIOSourceChanged;
            ReloadSettings();
        }

        /// <summary>
        /// Reads the devices present and the stored choices again.
        /// </summary>
        public void ReloadSettings()
        {
            Fill(_videoInputDevices, _avRetriever.VideoInputs);
            Fill(_audioInputDevices, _avRetriever.AudioInputs);
            Fill(_audioOutputDevices, _avRetriever.AudioOutputs);

            VideoInputDevice storedVideo = DevicePreference.Deserialize<VideoInputDevice>(_preferenceManager.GetPreferenceValue(PreferenceKey.VIDEO_INPUT));
            VideoInput = DevicePreference.Pick(_videoInputDevices, storedVideo == null ? null : storedVideo.name, d => d.name);

            AudioInputDevice storedInput = DevicePreference.Deserialize<AudioInputDevice>(_preferenceManager.GetPreferenceValue(PreferenceKey.AUDIO_INPUT));
            AudioInput = DevicePreference.Pick(_audioInputDevices, storedInput == null ? null : storedInput.name, d => d.name);

            AudioOutputDevice storedOutput = DevicePreference.Deserialize<AudioOutputDevice>(_preferenceManager.GetPreferenceValue(PreferenceKey.AUDIO_OUTPUT));
            AudioOutput = DevicePreference.Pick(_audioOutputDevices, storedOutput == null ? null : storedOutput.name, d => d.name);
        }

        public void ChangeVideoInputDevice(object data)
        {
            VideoInputDevice device = data as VideoInputDevice;
            if (device == null)
            {
                return;
            }
            VideoInput = device;
            Store(PreferenceKey.VIDEO_INPUT, device);
        }

        public void ChangeAudioInputDevice(object data)
        {
            AudioInputDevice device = data as AudioInputDevice;
            if (device == null)
            {
                return;
            }
            AudioInput = device;
            Store(PreferenceKey.AUDIO_INPUT, device);
        }

        public void ChangeAudioOutputDevice(object data)
        {
            AudioOutputDevice device = data as AudioOutputDevice;
            if (device == null)
            {
                return;
            }
            AudioOutput = device;
            Store(PreferenceKey.AUDIO_OUTPUT, device);
        }

        private void Store(PreferenceKey key, object device)
        {
            string stored = DevicePreference.Serialize(device);
            if (stored == null)
            {
                LogManager.Error("SettingInCallViewModel::Store - cannot store the device for {0}", key);
                return;
            }
            StorePreference(_preferenceManager, key, stored);
        }

        private void OnIOSourceChanged(object sender, AvailableIOSourceChangedEventArgs e)
        {
            // The bound lists change on the UI thread (the start-up lists the devices on a worker).
            RunOnUIThread(ReloadSettings);
        }

        private static void Fill<T>(ObservableCollection<T> target, T[] source)
        {
            target.Clear();
            if (source != null)
            {
                foreach (T item in source)
                {
                    target.Add(item);
                }
            }
        }

        public ObservableCollection<VideoInputDevice> VideoInputDevices
        {
            get { return _videoInputDevices; }
        }

        public ObservableCollection<AudioInputDevice> AudioInputDevices
        {
            get { return _audioInputDevices; }
        }

        public ObservableCollection<AudioOutputDevice> AudioOutputDevices
        {
            get { return _audioOutputDevices; }
        }

        public VideoInputDevice VideoInput
        {
            get { return _videoInput; }
            set
            {
                if (_videoInput != value)
                {
                    _videoInput = value;
                    OnPropertyChanged("VideoInput");
                }
            }
        }

        public AudioInputDevice AudioInput
        {
            get { return _audioInput; }
            set
            {
                if (_audioInput != value)
                {
                    _audioInput = value;
                    OnPropertyChanged("AudioInput");
                }
            }
        }

        public AudioOutputDevice AudioOutput
        {
            get { return _audioOutput; }
            set
            {
                if (_audioOutput != value)
                {
                    _audioOutput = value;
                    OnPropertyChanged("AudioOutput");
                }
            }
        }
    }
}
