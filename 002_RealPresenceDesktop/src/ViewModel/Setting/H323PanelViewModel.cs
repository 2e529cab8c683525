/*
 * Edits the H.323 calling settings: whether H.323 is on, gatekeeper registration, the gatekeeper
 * address, alias and E.164 number, and H.460. getPreferenceValueFromDB fills all six properties at
 * construction and on cancel. SaveAll writes all six back. CanSave is a separate check that
 * SaveAll does not call, so a caller that wants the rule must call it first. Each setter notifies
 * its binding and calls NotifySettingChanged only when the value really changes.
 */
using System;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// The H.323 page: calling over H.323, registering with a gatekeeper (its address, the alias
    /// and E.164 number) and H.460 firewall traversal.
    /// </summary>
    public class H323PanelViewModel : SettingPanelBaseViewModel
    {
        /// <summary>
        /// H.460 is stored as the engine's lower-case enabling names.
        /// </summary>
        private const string H460_ENABLED = "enabled";
        private const string H460_DISABLED = "disabled";

        private readonly ISettingRetriever _preferenceManager;

        private bool _enableH323Call;
        private bool _useGatekeeper;
        private string _gatekeeperAddress = string.Empty;
        private string _h323Alias = string.Empty;
        private string _e164Number = string.Empty;
        private bool _enableH460;

        public H323PanelViewModel(ISettingRetriever val)
        {
            LogManager.Debug("H323PanelViewModel::start!");
            _preferenceManager = val;
            getPreferenceValueFromDB();
        }

        /// <summary>
        /// Registering with a gatekeeper needs its address; with H.323 or registration off there
        /// is nothing to check.
        /// </summary>
        public bool CanSave()
        {
            // For example, H.323 on, gatekeeper on and an address of "  " trims to empty and gives
            // false. With either flag off, any address, even an empty one, passes.
            if (EnableH323Call && UseGatekeeper && String.IsNullOrEmpty((GatekeeperAddress ?? string.Empty).Trim()))
            {
                return false;
            }
            return true;
        }

        public override void SaveAll()
        {
            LogManager.Debug("H323PanelViewModel::SaveAll enter!");
            // The booleans are stored as bool.ToString text, "True" or "False".
            StorePreference(_preferenceManager, PreferenceKey.ENABLE_H323, _enableH323Call.ToString());
            StorePreference(_preferenceManager, PreferenceKey.GK_SERVER_REGISTRATION, _useGatekeeper.ToString());
            // The text fields are trimmed and nulls become empty only on save; loading keeps them
            // as stored.
            StorePreference(_preferenceManager, PreferenceKey.GK_ADDRESS, (_gatekeeperAddress ?? string.Empty).Trim());
            StorePreference(_preferenceManager, PreferenceKey.H323_ALIAS, (_h323Alias ?? string.Empty).Trim());
            StorePreference(_preferenceManager, PreferenceKey.H323_E164_NUMBER, (_e164Number ?? string.Empty).Trim());
            // Unlike the other flags, H.460 is written as "enabled" or "disabled" rather than as
            // "True" or "False".
            StorePreference(_preferenceManager, PreferenceKey.H323_ENABLE_H460, _enableH460 ? H460_ENABLED : H460_DISABLED);
            LogManager.Debug("H323PanelViewModel::SaveAll exit!");
        }

        public override void CancelSetting()
        {
            getPreferenceValueFromDB();
        }

        private void getPreferenceValueFromDB()
        {
            // The defaults passed for these reads are H.323 on, gatekeeper registration off and
            // empty text fields.
            EnableH323Call = ReadBool(_preferenceManager, PreferenceKey.ENABLE_H323, true);
            UseGatekeeper = ReadBool(_preferenceManager, PreferenceKey.GK_SERVER_REGISTRATION, false);
            GatekeeperAddress = ReadString(_preferenceManager, PreferenceKey.GK_ADDRESS, string.Empty);
            H323Alias = ReadString(_preferenceManager, PreferenceKey.H323_ALIAS, string.Empty);
            E164Number = ReadString(_preferenceManager, PreferenceKey.H323_E164_NUMBER, string.Empty);
            // The stored value is trimmed and compared ignoring case. Either "enabled" or the
            // boolean "True" turns H.460 on. For example, " Enabled " gives true, while
            // "disabled", "yes" or an empty value give false.
            string h460 = ReadString(_preferenceManager, PreferenceKey.H323_ENABLE_H460, H460_DISABLED).Trim();
            EnableH460 = h460.Equals(H460_ENABLED, StringComparison.OrdinalIgnoreCase) || h460.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
        }

        public bool EnableH323Call
        {
            get { return _enableH323Call; }
            set
            {
                if (_enableH323Call != value)
                {
                    _enableH323Call = value;
                    OnPropertyChanged("EnableH323Call");
                    NotifySettingChanged();
                }
            }
        }

        /// <summary>
        /// Register with the gatekeeper at GatekeeperAddress.
        /// </summary>
        public bool UseGatekeeper
        {
            get { return _useGatekeeper; }
            set
            {
                if (_useGatekeeper != value)
                {
                    _useGatekeeper = value;
                    OnPropertyChanged("UseGatekeeper");
                    NotifySettingChanged();
                }
            }
        }

        /// <summary>
        /// The address is required by CanSave only while both H.323 and gatekeeper registration are
        /// on.
        /// </summary>
        public string GatekeeperAddress
        {
            get { return _gatekeeperAddress; }
            set
            {
                if (_gatekeeperAddress != value)
                {
                    _gatekeeperAddress = value;
                    OnPropertyChanged("GatekeeperAddress");
                    NotifySettingChanged();
                }
            }
        }

        public string H323Alias
        {
            get { return _h323Alias; }
            set
            {
                if (_h323Alias != value)
                {
                    _h323Alias = value;
                    OnPropertyChanged("H323Alias");
                    NotifySettingChanged();
                }
            }
        }

        public string E164Number
        {
            get { return _e164Number; }
            set
            {
                if (_e164Number != value)
                {
                    _e164Number = value;
                    OnPropertyChanged("E164Number");
                    NotifySettingChanged();
                }
            }
        }

        /// <summary>
        /// Saved as the lower-case "enabled" or "disabled", not as the bool text.
        /// </summary>
        public bool EnableH460
        {
            get { return _enableH460; }
            set
            {
                if (_enableH460 != value)
                {
                    _enableH460 = value;
                    OnPropertyChanged("EnableH460");
                    NotifySettingChanged();
                }
            }
        }
    }
}
