/*
 * Holds the SIP page's values in fields that mirror the stored preferences.
 * getPreferenceValueFromDB fills them through the property setters, the view edits them through
 * the same setters, and SaveAll writes the fields back with StorePreference. Each setter raises
 * PropertyChanged and then NotifySettingChanged only when the value actually differs, so
 * SettingsViewModel marks the dialog dirty only on real edits. SettingsViewModel calls CanSave
 * before SaveAll and saves nothing when it returns false; SaveAll itself does no checking.
 */
using System;
using System.Collections.Generic;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// The SIP page: calling over SIP, registering with a SIP server (proxy, registrar, transport,
    /// the account) and checking the server's certificate.
    /// </summary>
    public class SipPanelViewModel : SettingPanelBaseViewModel
    {
        /// <summary>
        /// One list shared by every instance and returned as is by Transports; its entries are the
        /// choices offered for Transport.
        /// </summary>
        private static readonly List<string> _transports = new List<string> { "Auto", "TCP", "UDP", "TLS" };

        /// <summary>
        /// Source and target of every read and write on this page: the constructor, CancelSetting
        /// and SaveAll all use this same object.
        /// </summary>
        private readonly ISettingRetriever _preferenceManager;

        /// <summary>
        /// The constructor replaces every one of these initial values with the stored value or the
        /// read default before anything else can read them. For example, EnableSipCall starts false
        /// here, but it is read back with a default of true.
        /// </summary>
        private bool _enableSipCall;
        private bool _useSipServer;
        private string _proxyServer = string.Empty;
        private string _registrarServer = string.Empty;
        private string _transport = "Auto";
        private string _userName = string.Empty;
        private string _domain = string.Empty;
        private string _authorizationName = string.Empty;
        private string _password = string.Empty;
        private bool _verifyCertificate;

        public SipPanelViewModel(ISettingRetriever val)
        {
            LogManager.Debug("SipPanelViewModel::start!");
            _preferenceManager = val;
            // This load runs before SettingsViewModel attaches to SettingChanged, so the setter
            // notifications it fires reach no listener and a new dialog starts clean.
            getPreferenceValueFromDB();
        }

        /// <summary>
        /// Registering with a SIP server needs a server (registrar or proxy) and a user name; with
        /// SIP or registration off there is nothing to check.
        /// </summary>
        public bool CanSave()
        {
            // The checks apply only when both switches are on; with either one off, the server and
            // account fields may be empty and the page still saves.
            if (EnableSipCall && UseSipServer)
            {
                // Whitespace-only counts as empty, and either server is enough. Example: registrar
                // "  ", proxy set and user name "u1" gives true; the same with user name " " gives
                // false.
                bool hasServer = !String.IsNullOrEmpty((RegistrarServer ?? string.Empty).Trim())
                    || !String.IsNullOrEmpty((ProxyServer ?? string.Empty).Trim());
                bool hasUser = !String.IsNullOrEmpty((UserName ?? string.Empty).Trim());
                return hasServer && hasUser;
            }
            return true;
        }

        public override void SaveAll()
        {
            LogManager.Debug("SipPanelViewModel::SaveAll enter!");
            // Bools are stored through bool.ToString, as "True" or "False". The fields are written
            // directly, so saving raises no change notification.
            StorePreference(_preferenceManager, PreferenceKey.ENABLE_SIP, _enableSipCall.ToString());
            StorePreference(_preferenceManager, PreferenceKey.SIP_SERVER_REGISTRATION, _useSipServer.ToString());
            // Text fields are trimmed before storing, but the in-memory fields keep their spaces
            // until the next load.
            StorePreference(_preferenceManager, PreferenceKey.SIP_PROXY_SERVER, (_proxyServer ?? string.Empty).Trim());
            StorePreference(_preferenceManager, PreferenceKey.SIP_REGISTAR_SERVER, (_registrarServer ?? string.Empty).Trim());
            // Transport is stored as held, without trimming.
            StorePreference(_preferenceManager, PreferenceKey.SIP_TRANSPORT, _transport);
            StorePreference(_preferenceManager, PreferenceKey.SIP_USERNAME, (_userName ?? string.Empty).Trim());
            StorePreference(_preferenceManager, PreferenceKey.SIP_DOMAIN, (_domain ?? string.Empty).Trim());
            StorePreference(_preferenceManager, PreferenceKey.SIP_AUTHORIZATION_NAME, (_authorizationName ?? string.Empty).Trim());
            // The password is stored without trimming, so leading or trailing spaces are kept;
            // null is written as an empty string.
            StorePreference(_preferenceManager, PreferenceKey.SIP_PASSWORD, _password ?? string.Empty);
            StorePreference(_preferenceManager, PreferenceKey.SIP_VERIFY_CERT, _verifyCertificate.ToString());
            LogManager.Debug("SipPanelViewModel::SaveAll exit!");
        }

        public override void CancelSetting()
        {
            // Unsaved edits are dropped here; values that already equal the stored ones raise no
            // notification.
            getPreferenceValueFromDB();
        }

        private void getPreferenceValueFromDB()
        {
            // Defaults when nothing is stored: SIP calling on, registration off, transport "Auto",
            // certificate check off, and every text field empty.
            EnableSipCall = ReadBool(_preferenceManager, PreferenceKey.ENABLE_SIP, true);
            UseSipServer = ReadBool(_preferenceManager, PreferenceKey.SIP_SERVER_REGISTRATION, false);
            ProxyServer = ReadString(_preferenceManager, PreferenceKey.SIP_PROXY_SERVER, string.Empty);
            RegistrarServer = ReadString(_preferenceManager, PreferenceKey.SIP_REGISTAR_SERVER, string.Empty);
            Transport = ReadString(_preferenceManager, PreferenceKey.SIP_TRANSPORT, "Auto");
            UserName = ReadString(_preferenceManager, PreferenceKey.SIP_USERNAME, string.Empty);
            Domain = ReadString(_preferenceManager, PreferenceKey.SIP_DOMAIN, string.Empty);
            AuthorizationName = ReadString(_preferenceManager, PreferenceKey.SIP_AUTHORIZATION_NAME, string.Empty);
            Password = ReadString(_preferenceManager, PreferenceKey.SIP_PASSWORD, string.Empty);
            VerifyCertificate = ReadBool(_preferenceManager, PreferenceKey.SIP_VERIFY_CERT, false);
        }

        /// <summary>
        /// The transports the engine accepts.
        /// </summary>
        public List<string> Transports
        {
            get { return _transports; }
        }

        public bool EnableSipCall
        {
            get { return _enableSipCall; }
            set
            {
                // The equality check stops unchanged assignments, such as a reload that finds the
                // same stored value, from marking the settings dirty.
                if (_enableSipCall != value)
                {
                    _enableSipCall = value;
                    // PropertyChanged is raised before NotifySettingChanged, so the view is told
                    // of the new value before the dialog's dirty flag updates.
                    OnPropertyChanged("EnableSipCall");
                    NotifySettingChanged();
                }
            }
        }

        /// <summary>
        /// Register with the SIP server.
        /// </summary>
        public bool UseSipServer
        {
            get { return _useSipServer; }
            set
            {
                if (_useSipServer != value)
                {
                    _useSipServer = value;
                    OnPropertyChanged("UseSipServer");
                    NotifySettingChanged();
                }
            }
        }

        public string ProxyServer
        {
            get { return _proxyServer; }
            set
            {
                if (_proxyServer != value)
                {
                    _proxyServer = value;
                    OnPropertyChanged("ProxyServer");
                    NotifySettingChanged();
                }
            }
        }

        public string RegistrarServer
        {
            get { return _registrarServer; }
            set
            {
                if (_registrarServer != value)
                {
                    _registrarServer = value;
                    OnPropertyChanged("RegistrarServer");
                    NotifySettingChanged();
                }
            }
        }

        public string Transport
        {
            get { return _transport; }
            set
            {
                if (_transport != value)
                {
                    _transport = value;
                    OnPropertyChanged("Transport");
                    NotifySettingChanged();
                }
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    OnPropertyChanged("UserName");
                    NotifySettingChanged();
                }
            }
        }

        public string Domain
        {
            get { return _domain; }
            set
            {
                if (_domain != value)
                {
                    _domain = value;
                    OnPropertyChanged("Domain");
                    NotifySettingChanged();
                }
            }
        }

        public string AuthorizationName
        {
            get { return _authorizationName; }
            set
            {
                if (_authorizationName != value)
                {
                    _authorizationName = value;
                    OnPropertyChanged("AuthorizationName");
                    NotifySettingChanged();
                }
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged("Password");
                    NotifySettingChanged();
                }
            }
        }

        public bool VerifyCertificate
        {
            get { return _verifyCertificate; }
            set
            {
                if (_verifyCertificate != value)
                {
                    _verifyCertificate = value;
                    OnPropertyChanged("VerifyCertificate");
                    NotifySettingChanged();
                }
            }
        }
    }
}
