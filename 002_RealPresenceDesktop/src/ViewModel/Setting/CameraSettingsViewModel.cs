using System;
using System.Collections.ObjectModel;
using RealPresenceDesktop.Model.MediaControl;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// The camera page: the cameras present and the one chosen. A camera picked here is shown in
    /// the preview at once; it is stored by SaveAll, and Cancel puts the stored camera back.
    /// </summary>
    public class CameraSettingsViewModel : SettingPanelBaseViewModel
    {
        /// <summary>
        /// True once a camera was picked on the page and not yet saved or cancelled; the settings
        /// dialog's Cancel then applies the stored camera again.
        /// </summary>
        public static bool IsDirty = false;

        private readonly ISettingRetriever _preferenceManager;
        private readonly IAvailableAvInputOutputRetriever _avRetriever;
        private readonly ObservableCollection<VideoInputDevice> _videoInputDevices = new ObservableCollection<VideoInputDevice>();
        private VideoInputDevice _videoInput;

        public CameraSettingsViewModel(ISettingRetriever val, IAvailableAvInputOutputRetriever avRetriever)
        {
            LogManager.Debug("CameraSettingsViewModel::start!");
            _preferenceManager = val;
            _avRetriever = avRetriever;
            _avRetriever.AvailableIOSourceChanged -= OnIOSourceChanged;
            _avRetriever.AvailableIOSourceChanged += OnIOSourceChanged;
            UpdateVideoInputDevices();
            getPreferenceValueFromDB();
        }

        /// <summary>
        /// Shows the camera picked in the list; data is the list item.
        /// </summary>
        public void ChangeVideoInputDevice(object data)
        {
            VideoInputDevice device = data as VideoInputDevice;
            if (device == null)
            {
                LogManager.Warn("CameraSettingsViewModel::ChangeVideoInputDevice - not a camera");
                return;
            }
            if (VideoInput != null && VideoInput.id == device.id && DevicePreference.SameName(VideoInput.name, device.name))
            {
                return;
            }

            VideoInput = device;
            ModuleContext.Instance.AVInputOutputManager.SetVideoInputByDevice(device);
            IsDirty = true;
            NotifySettingChanged();
        }

        public override void SaveAll()
        {
            LogManager.Debug("CameraSettingsViewModel::SaveAll enter!");
            if (_videoInput != null)
            {
                string stored = DevicePreference.Serialize(_videoInput);
                if (stored != null)
                {
                    StorePreference(_preferenceManager, PreferenceKey.VIDEO_INPUT, stored);
                }
            }
            IsDirty = false;
            LogManager.Debug("CameraSettingsViewModel::SaveAll exit!");
        }

        public override void CancelSetting()
        {
            getPreferenceValueFromDB();
        }

        private void OnIOSourceChanged(object sender, AvailableIOSourceChangedEventArgs e)
        {
            if (e.SourceType == IOSourceType.VideoInputs || e.SourceType == IOSourceType.AllIOSources)
            {
                // Also raised on the start-up worker that lists the devices: the bound list
                // changes on the UI thread.
                RunOnUIThread(() =>
                {
                    UpdateVideoInputDevices();
                    getPreferenceValueFromDB();
                });
            }
        }

        private void UpdateVideoInputDevices()
        {
            _videoInputDevices.Clear();
            VideoInputDevice[] devices = _avRetriever.VideoInputs;
            if (devices != null)
            {
                foreach (VideoInputDevice device in devices)
                {
                    _videoInputDevices.Add(device);
                }
            }
        }

        /// <summary>
        /// The stored camera when it is present, else the first camera ("AUTO" also means the
        /// first); null with no camera at all.
        /// </summary>
        private void getPreferenceValueFromDB()
        {
            VideoInputDevice stored = DevicePreference.Deserialize<VideoInputDevice>(_preferenceManager.GetPreferenceValue(PreferenceKey.VIDEO_INPUT));
            VideoInput = DevicePreference.Pick(_videoInputDevices, stored == null ? null : stored.name, d => d.name);
        }

        public ObservableCollection<VideoInputDevice> VideoInputDevices
        {
            get { return _videoInputDevices; }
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
    }
}
