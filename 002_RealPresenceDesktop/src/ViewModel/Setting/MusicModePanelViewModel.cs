/*
 * Exposes the music-mode "disable echo cancellation" option in the settings panel and gives the
 * panel access to the shared MusicViewModel. Setting the flag applies it to the media controller
 * at once, and the noise-floor calibration control is enabled only while echo cancellation is on.
 * SaveAll stores the flag as a preference. CancelSetting only logs and does not reload the flag.
 */
using RealPresenceDesktop.Model.MediaControl;
using RealPresenceDesktop.Model.MusicMode;
using RealPresenceDesktop.Model.Preference;

using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.SideBarInCall;

namespace RealPresenceDesktop.ViewModel.Setting
{
    public class MusicModePanelViewModel : SettingPanelBaseViewModel
    {
        /// <summary>
        /// This is the process-wide MusicViewModel singleton, so calibration state is shared with
        /// every other user of it.
        /// </summary>
        MusicViewModel musicVM = MusicViewModel.Instance;
        private ISettingRetriever _preferenceManager;

        public MusicModePanelViewModel(ISettingRetriever val)
        {
            _preferenceManager = val;
            // Goes through the property, so a stored "True" differs from the false default and
            // immediately disables echo cancellation in the media controller.
            DisableAECFlag = bool.Parse(_preferenceManager.GetPreferenceValue(PreferenceKey.MUSIC_MODE_DISABLE_AEC));
        }

        public override void CancelSetting()
        {
            LogManager.Debug("MusicModePanelViewModel::CancelSetting end");
        }

        bool disableAECFlag = false;
        public void DisableAEC(bool flag)
        {
            MediaController.Instance().DisableAEC(flag);
        }
        public bool DisableAECFlag
        {
            get
            {
                return disableAECFlag;
            }
            set
            {
                if (disableAECFlag != value)
                {
                    disableAECFlag = value;
                    DisableAEC(disableAECFlag);
                    // Noise-floor calibration is allowed only while echo cancellation is active.
                    musicVM.IsCalibrateNoiseFloorEnable = !disableAECFlag;
                }
                // These two calls sit outside the change guard, so they run on every assignment,
                // even when the value is unchanged.
                OnPropertyChanged("DisableAECFlag");
                NotifySettingChanged();
            }
        }

        public MusicViewModel MusicVM
        {
            get
            {
                return musicVM;
            }
        }

        public override void SaveAll()
        {
            LogManager.Debug("MusicModePanelViewModel::SaveAll start!");
            SaveChanges(PreferenceKey.MUSIC_MODE_DISABLE_AEC, DisableAECFlag.ToString());
        }

        private void SaveChanges(PreferenceKey key, string value)
        {
            PreferenceItem preItem = _preferenceManager.GetPreferenceItem(key);
            preItem.ChangeValueAndNotify(value, null);
        }
    }
}
