/*
 * Keeps two on/off settings for smart pairing with room systems: pairing itself and automatic
 * finding. They are read from the preference store when the page is built and again on cancel, and
 * both are written back on save. Loading goes through the property setters, so bindings refresh
 * and the page is marked changed only for values that differ from the current ones. When nothing
 * is stored, both settings come out true, since true is passed as the fallback.
 */
using System;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// The smart pairing page: pairing with room systems, and finding them automatically.
    /// </summary>
    public class PPCIPSettingsViewModel : SettingPanelBaseViewModel
    {
        private readonly ISettingRetriever _preferenceManager;

        private bool _enablePPCIP;
        private bool _enableAutoDetect;

        public PPCIPSettingsViewModel(ISettingRetriever val)
        {
            LogManager.Debug("PPCIPSettingsViewModel::start!");
            _preferenceManager = val;
            getPreferenceValueFromDB();
        }

        public override void SaveAll()
        {
            LogManager.Debug("PPCIPSettingsViewModel::SaveAll enter!");
            // Each flag is stored as its ToString text, "True" or "False".
            StorePreference(_preferenceManager, PreferenceKey.ENABLE_PPCIP, _enablePPCIP.ToString());
            StorePreference(_preferenceManager, PreferenceKey.ENABLE_PPCIP_AUTO_DETECT, _enableAutoDetect.ToString());
            LogManager.Debug("PPCIPSettingsViewModel::SaveAll exit!");
        }

        public override void CancelSetting()
        {
            // Cancel drops unsaved edits by reading the stored values again; only properties whose
            // value differs raise change events.
            getPreferenceValueFromDB();
        }

        private void getPreferenceValueFromDB()
        {
            // The fields start as false, so a stored or fallback true goes through the setter and
            // raises a change.
            EnablePPCIP = ReadBool(_preferenceManager, PreferenceKey.ENABLE_PPCIP, true);
            EnableAutoDetect = ReadBool(_preferenceManager, PreferenceKey.ENABLE_PPCIP_AUTO_DETECT, true);
        }

        public bool EnablePPCIP
        {
            get { return _enablePPCIP; }
            set
            {
                // Setting the same value again raises nothing and does not mark the page as
                // changed.
                if (_enablePPCIP != value)
                {
                    _enablePPCIP = value;
                    OnPropertyChanged("EnablePPCIP");
                    NotifySettingChanged();
                }
            }
        }

        /// <summary>
        /// Listen for nearby room systems without being asked.
        /// </summary>
        public bool EnableAutoDetect
        {
            get { return _enableAutoDetect; }
            set
            {
                if (_enableAutoDetect != value)
                {
                    _enableAutoDetect = value;
                    OnPropertyChanged("EnableAutoDetect");
                    NotifySettingChanged();
                }
            }
        }
    }
}
