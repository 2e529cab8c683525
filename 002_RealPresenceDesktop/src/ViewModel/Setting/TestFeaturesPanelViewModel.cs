using System;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// The test features page: hidden behind a password that, once entered, is stored so the page
    /// opens directly afterwards; it switches the face-brighten demo mode and the video fence.
    /// </summary>
    public class TestFeaturesPanelViewModel : SettingPanelBaseViewModel
    {
        private readonly ISettingRetriever _preferenceManager;

        private string _testFeaturePassword = string.Empty;
        private bool _needPassword = true;
        private bool _enableFaceBrightenDemoMode;
        private bool _enableVideoFence;

        public TestFeaturesPanelViewModel(ISettingRetriever val)
        {
            LogManager.Debug("TestFeaturesPanelViewModel::start!");
            _preferenceManager = val;
            getPreferenceValueFromDB();
        }

        /// <summary>
        /// Stores the password the page accepted, so the prompt is not shown again.
        /// </summary>
        public void SaveTestFeaturePassword()
        {
            StorePreference(_preferenceManager, PreferenceKey.TEST_FEATURE_PASSWORD, _testFeaturePassword ?? string.Empty);
        }

        public override void SaveAll()
        {
            LogManager.Debug("TestFeaturesPanelViewModel::SaveAll enter!");
            StorePreference(_preferenceManager, PreferenceKey.ENABLE_FACE_BRIGHTEN_DEMOMODE, _enableFaceBrightenDemoMode.ToString());
            StorePreference(_preferenceManager, PreferenceKey.ENABLE_VIDEO_FENCE, _enableVideoFence.ToString());
            LogManager.Debug("TestFeaturesPanelViewModel::SaveAll exit!");
        }

        public override void CancelSetting()
        {
            getPreferenceValueFromDB();
        }

        /// <summary>
        /// Loads the stored password and features; with no password stored the page asks for
        /// one.
        /// </summary>
        public void getPreferenceValueFromDB()
        {
            TestFeaturePassword = ReadString(_preferenceManager, PreferenceKey.TEST_FEATURE_PASSWORD, string.Empty);
            NeedPassword = String.IsNullOrEmpty(TestFeaturePassword);
            EnableFaceBrightenDemoMode = ReadBool(_preferenceManager, PreferenceKey.ENABLE_FACE_BRIGHTEN_DEMOMODE, false);
            EnableVideoFence = ReadBool(_preferenceManager, PreferenceKey.ENABLE_VIDEO_FENCE, false);
        }

        public string TestFeaturePassword
        {
            get { return _testFeaturePassword; }
            set
            {
                if (_testFeaturePassword != value)
                {
                    _testFeaturePassword = value;
                    OnPropertyChanged("TestFeaturePassword");
                }
            }
        }

        /// <summary>
        /// True while the page shows the password prompt instead of the features.
        /// </summary>
        public bool NeedPassword
        {
            get { return _needPassword; }
            set
            {
                if (_needPassword != value)
                {
                    _needPassword = value;
                    OnPropertyChanged("NeedPassword");
                }
            }
        }

        public bool EnableFaceBrightenDemoMode
        {
            get { return _enableFaceBrightenDemoMode; }
            set
            {
                if (_enableFaceBrightenDemoMode != value)
                {
                    _enableFaceBrightenDemoMode = value;
                    OnPropertyChanged("EnableFaceBrightenDemoMode");
                    NotifySettingChanged();
                }
            }
        }

        public bool EnableVideoFence
        {
            get { return _enableVideoFence; }
            set
            {
                if (_enableVideoFence != value)
                {
                    _enableVideoFence = value;
                    OnPropertyChanged("EnableVideoFence");
                    NotifySettingChanged();
                }
            }
        }
    }
}
