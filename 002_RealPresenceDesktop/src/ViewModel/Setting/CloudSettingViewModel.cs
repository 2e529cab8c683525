/*
 * Holds the cloud account name and password for the settings page. They are loaded from the
 * preferences in the constructor and again by CancelSetting, and written back by SaveAll. Each
 * setter notifies its binding and calls NotifySettingChanged when the value differs. Loading goes
 * through those setters, so a stored value that differs from the current field also counts as a
 * change.
 */
using System;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// The cloud page: the cloud meeting account, checked by the page against the cloud service
    /// and used by the meeting page to sign in.
    /// </summary>
    public class CloudSettingViewModel : SettingPanelBaseViewModel
    {
        private readonly ISettingRetriever _preferenceManager;

        private string _cloudAccountName = string.Empty;
        private string _cloudAccountPassword = string.Empty;

        public CloudSettingViewModel(ISettingRetriever val)
        {
            LogManager.Debug("CloudSettingViewModel::start!");
            _preferenceManager = val;
            getPreferenceValueFromDB();
        }

        public override void SaveAll()
        {
            LogManager.Debug("CloudSettingViewModel::SaveAll enter!");
            // The name is trimmed before storing and a null is kept as an empty string. The
            // password is stored as typed, without trimming.
            StorePreference(_preferenceManager, PreferenceKey.CLOUD_ACCOUNT_NAME, (_cloudAccountName ?? string.Empty).Trim());
            StorePreference(_preferenceManager, PreferenceKey.CLOUD_ACCOUNT_PASSWORD, _cloudAccountPassword ?? string.Empty);
            LogManager.Debug("CloudSettingViewModel::SaveAll exit!");
        }

        public override void CancelSetting()
        {
            getPreferenceValueFromDB();
        }

        private void getPreferenceValueFromDB()
        {
            // Empty is the default passed when reading either key. Starting from empty fields,
            // only a non-empty stored value fires the setters' notifications.
            CloudAccountName = ReadString(_preferenceManager, PreferenceKey.CLOUD_ACCOUNT_NAME, string.Empty);
            CloudAccountPassword = ReadString(_preferenceManager, PreferenceKey.CLOUD_ACCOUNT_PASSWORD, string.Empty);
        }

        public string CloudAccountName
        {
            get { return _cloudAccountName; }
            set
            {
                if (_cloudAccountName != value)
                {
                    _cloudAccountName = value;
                    OnPropertyChanged("CloudAccountName");
                    NotifySettingChanged();
                }
            }
        }

        public string CloudAccountPassword
        {
            get { return _cloudAccountPassword; }
            set
            {
                if (_cloudAccountPassword != value)
                {
                    _cloudAccountPassword = value;
                    OnPropertyChanged("CloudAccountPassword");
                    NotifySettingChanged();
                }
            }
        }
    }
}
