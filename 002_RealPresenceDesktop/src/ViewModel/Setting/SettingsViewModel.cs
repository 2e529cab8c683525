using System;
using System.Collections.Generic;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// The settings dialog: one view model per page, shared by every view through getInstance.
    /// Save writes every page to the stored preferences (PreferenceItem.ChangeValueAndNotify, kept
    /// in the database by the user preference manager) and then tells the observers of the
    /// changed preferences at once; Cancel reloads every page. The dialog also follows the call
    /// status, so it can step aside for an incoming call.
    /// </summary>
    public class SettingsViewModel : CallSessionViewModelBase
    {
        private static readonly object lockObj = new object();
        private static SettingsViewModel singleVM = null;

        private readonly List<SettingPanelBaseViewModel> _panels = new List<SettingPanelBaseViewModel>();

        private readonly ProfilePanelViewModel _profilePanelVM;
        private readonly CloudSettingViewModel _cloudSettingVM;
        private readonly GeneralPanelViewModel _generalPanelVM;
        private readonly NetworkPanelViewModel _networkPanelVM;
        private readonly H323PanelViewModel _h323PanelVM;
        private readonly SipPanelViewModel _sipPanelVM;
        private readonly AVPanelViewModel _avPanelVM;
        private readonly MusicModePanelViewModel _musicModePanelVM;
        private readonly CameraSettingsViewModel _cameraSettingsVM;
        private readonly NATSettingsViewModel _natSettingsVM;
        private readonly PPCIPSettingsViewModel _ppcipSettingsVM;
        private readonly TestFeaturesPanelViewModel _testFeaturesPanelVM;
        private readonly AdvanceSettingsViewModel _advanceSettingsVM;

        private bool _isSettingsDirty = false;

        /// <summary>
        /// The one instance, built on first use; the second check inside the lock stops two
        /// threads from each building one.
        /// </summary>
        public static SettingsViewModel getInstance()
        {
            if (singleVM == null)
            {
                lock (lockObj)
                {
                    if (singleVM == null)
                    {
                        singleVM = new SettingsViewModel();
                    }
                }
            }
            return singleVM;
        }

        /// <summary>
        /// Every page reads the user's stored preferences. The pages are built before their
        /// change events are followed, so loading them does not mark the dialog as changed.
        /// </summary>
        protected SettingsViewModel()
        {
            LogManager.Debug("SettingsViewModel::start!");
            ISettingRetriever preferences = ModuleContext.Instance.UserPreferenceRetriever;

            _profilePanelVM = AddPanel(new ProfilePanelViewModel(preferences, ModuleContext.Instance.ProfileManager));
            _cloudSettingVM = AddPanel(new CloudSettingViewModel(preferences));
            _generalPanelVM = AddPanel(new GeneralPanelViewModel(preferences));
            _networkPanelVM = AddPanel(new NetworkPanelViewModel(preferences));
            _h323PanelVM = AddPanel(new H323PanelViewModel(preferences));
            _sipPanelVM = AddPanel(new SipPanelViewModel(preferences));
            _avPanelVM = AddPanel(new AVPanelViewModel(preferences));
            _musicModePanelVM = AddPanel(new MusicModePanelViewModel(preferences));
            _cameraSettingsVM = AddPanel(new CameraSettingsViewModel(preferences, ModuleContext.Instance.AvailableAvInputOutputRetriever));
            _natSettingsVM = AddPanel(new NATSettingsViewModel(preferences));
            _ppcipSettingsVM = AddPanel(new PPCIPSettingsViewModel(preferences));
            _testFeaturesPanelVM = AddPanel(new TestFeaturesPanelViewModel(preferences));
            _advanceSettingsVM = AddPanel(AdvanceSettingsViewModel.GetCloseCaptionSettingsViewModel());

            _isSettingsDirty = false;
            registerEvents();
        }

        private T AddPanel<T>(T panel) where T : SettingPanelBaseViewModel
        {
            _panels.Add(panel);
            panel.SettingChanged += Panel_SettingChanged;
            return panel;
        }

        private void Panel_SettingChanged(object sender, EventArgs e)
        {
            IsSettingsDirty = true;
        }

        #region Save and cancel

        /// <summary>
        /// The pages that are checked before saving (H.323, SIP and NAT) all hold valid values.
        /// </summary>
        public bool CanSaveAll()
        {
            return _h323PanelVM.CanSave() && _sipPanelVM.CanSave() && _natSettingsVM.CanSave();
        }

        /// <summary>
        /// Writes every page to the stored preferences, then tells the observers of the changed
        /// preferences (call server configuration, connection panel and so on) once. Returns false
        /// and saves nothing when a checked page holds invalid values.
        /// </summary>
        public bool SaveAll()
        {
            LogManager.Debug("SettingsViewModel::SaveAll enter!");
            if (!CanSaveAll())
            {
                LogManager.Warn("SettingsViewModel::SaveAll - invalid values, nothing saved");
                return false;
            }

            foreach (SettingPanelBaseViewModel panel in _panels)
            {
                try
                {
                    panel.SaveAll();
                }
                catch (Exception ex)
                {
                    LogManager.Error("SettingsViewModel::SaveAll - {0} failed: {1}", panel.GetType().Name, ex.Message);
                }
            }
            PreferenceNotificationMediatorManager.Instance.NotifyChanges();

            CameraSettingsViewModel.IsDirty = false;
            IsSettingsDirty = false;
            LogManager.Debug("SettingsViewModel::SaveAll exit!");
            return true;
        }

        /// <summary>
        /// Puts every page back to the stored preferences.
        /// </summary>
        public void CancelAll()
        {
            LogManager.Debug("SettingsViewModel::CancelAll enter!");
            foreach (SettingPanelBaseViewModel panel in _panels)
            {
                try
                {
                    panel.CancelSetting();
                }
                catch (Exception ex)
                {
                    LogManager.Error("SettingsViewModel::CancelAll - {0} failed: {1}", panel.GetType().Name, ex.Message);
                }
            }
            IsSettingsDirty = false;
            LogManager.Debug("SettingsViewModel::CancelAll exit!");
        }

        /// <summary>
        /// True after an edit on any page until the next save or cancel.
        /// </summary>
        public bool IsSettingsDirty
        {
            get { return _isSettingsDirty; }
            set
            {
                if (_isSettingsDirty != value)
                {
                    _isSettingsDirty = value;
                    OnPropertyChanged("IsSettingsDirty");
                }
            }
        }

        #endregion

        #region Pages

        public ProfilePanelViewModel ProfilePanelVM
        {
            get { return _profilePanelVM; }
        }

        public CloudSettingViewModel CloudSettingVM
        {
            get { return _cloudSettingVM; }
        }

        public GeneralPanelViewModel GeneralPanelVM
        {
            get { return _generalPanelVM; }
        }

        public NetworkPanelViewModel NetworkPanelVM
        {
            get { return _networkPanelVM; }
        }

        public H323PanelViewModel H323PanelVM
        {
            get { return _h323PanelVM; }
        }

        public SipPanelViewModel SipPanelVM
        {
            get { return _sipPanelVM; }
        }

        public AVPanelViewModel AVPanelVM
        {
            get { return _avPanelVM; }
        }

        public MusicModePanelViewModel MusicModePanelVM
        {
            get { return _musicModePanelVM; }
        }

        public CameraSettingsViewModel CameraSettingsVM
        {
            get { return _cameraSettingsVM; }
        }

        public NATSettingsViewModel NATSettingsVM
        {
            get { return _natSettingsVM; }
        }

        public PPCIPSettingsViewModel PPCIPSettingsVM
        {
            get { return _ppcipSettingsVM; }
        }

        public TestFeaturesPanelViewModel TestFeaturesPanelVM
        {
            get { return _testFeaturesPanelVM; }
        }

        public AdvanceSettingsViewModel AdvanceSettingsVM
        {
            get { return _advanceSettingsVM; }
        }

        #endregion
    }
}
