/*
 * Keeps the CMA sign-in state: it reads saved sign-in details from user preferences, checks
 * whether they are complete, resolves a server address from an email domain through a DNS SRV
 * lookup, and builds the LoginInfo handed to the CMA connection manager. Login and
 * InitCMAServerConnection both go through GatherLoginInfo, which reads CurrentSavedSigninInfo, and
 * that property is rebuilt from preferences on every read. A password the user typed but did not
 * save lives only in memory and is used whenever the matching preference says the password is not
 * saved. Email-based resolution is tried before a stored server address, and a stored address is
 * paired with port 443.
 */
using System;

using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.CMAIntegration
{
    /// <summary>
    /// Works on preferences read through the injected retriever and on the connection manager taken
    /// from ModuleContext.Instance.
    /// </summary>
    public class CMASigninAssistant : ICMASigninAssistant
    {
        ISettingRetriever _userPreference;
        /// <summary>
        /// Password from the last Login call, held only in memory; CurrentSavedSigninInfo returns
        /// it when saving is off, and Logout sets it to empty.
        /// </summary>
        private string _unsavedPassword;
        /// <summary>
        /// Fixed server address used in RPCloud mode instead of a preference value.
        /// </summary>
        private readonly string _rpCloundServerAddress = "cloudserver.example";
        /// <summary>
        /// SRV service label put in front of the email's domain, so a domain d is queried as
        /// _cmaconfig._tcp.d.
        /// </summary>
        private readonly string _cmaConfigSrv = "_cmaconfig._tcp";

        public CMASigninAssistant(ISettingRetriever userPreference)
        {
            _userPreference = userPreference;

        }
        #region ICMASigninAssistant Members

        public void Login(SigninInfo info)
        {
            // Stored before GatherLoginInfo runs because that call reads CurrentSavedSigninInfo,
            // which picks this value up when the password is not saved; a saved password comes
            // from preferences instead and this value is then ignored.
            _unsavedPassword = info._password;
            // GatherLoginInfo returns null when user details or the server address are incomplete,
            // and that null is passed on as is.
            ModuleContext.Instance.CMAConnectionManager.LoginCMAServer(GatherLoginInfo());
        }

        public void Logout()
        {
            ModuleContext.Instance.CMAConnectionManager.LogoutCMAServer();
            // After this, an unsaved-mode read yields an empty password, so IsCmaUserInfoComplete
            // reports false until Login runs again.
            _unsavedPassword = "";
        }

        public void SkipLogin()
        {
            // Turns the CMA preference off; NotifyChanges on the next line sends the change to
            // listeners before the logout.
            _userPreference.GetPreferenceItem(PreferenceKey.ENABLE_CMA).ChangeValueAndNotify(false.ToString(), null);
            PreferenceNotificationMediatorManager.Instance.NotifyChanges();

            ModuleContext.Instance.CMAConnectionManager.LogoutCMAServer();
        }

        public bool IsSigninInfoCompleted(SigninInfo info)
        {
            // With CMA disabled any info counts as complete; with it enabled both an address
            // (resolvable email or non-empty server address) and user details are required.
            if (bool.Parse(_userPreference.GetPreferenceValue(PreferenceKey.ENABLE_CMA)))
            {
                if (this.IsCmaAddressInfoComplete(info) && this.IsCmaUserInfoComplete(info))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Resolve CMA server address by email information
        /// 0 means success, any other value means failed to resolve 
        /// </summary>
        public int ResolveCMAAddressByEmail(string emailAddress, out string resolvedAddress,out int port)
        {
            
            if (string.IsNullOrEmpty(emailAddress))
            {
                resolvedAddress = "";
                port = -1;
                return -1;
            }

            string domainRR = emailAddress.Substring(emailAddress.IndexOf('@')+1); // RR - Resource Record
            
            // The out values get defaults here so they are assigned on the path that returns
            // without a lookup.
            resolvedAddress = "";
            port = -1;

            // An input ending in '@' leaves an empty domain and returns -1 without any DNS query.
            if (!string.IsNullOrEmpty(domainRR))
            {
                // The result code of the SRV lookup is returned unchanged; per the summary, 0
                // means success.
                int res = DnsUtil.GetSRVRecord(_cmaConfigSrv +"."+ domainRR, domainRR, out resolvedAddress, out port);

                // On success anything from '@' onward is cut from the resolved address, so
                // "host@x" becomes "host".
                if (0 == res && resolvedAddress.IndexOf("@") >= 0)
                {
                    resolvedAddress = resolvedAddress.Substring(0, resolvedAddress.IndexOf("@"));
                }

                return res;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Builds a new SigninInfo on each get, so changing the returned object never changes
        /// preferences. The sign-in mode picks which preference keys are read; if the mode is
        /// neither RPCloud nor Enterprise the fields keep their defaults.
        /// </summary>
        public SigninInfo CurrentSavedSigninInfo
        {
            get
            {
                SigninInfo info = new SigninInfo();

                CMASignInMode mode = GetCurrentSigninMode();

                if (mode == CMASignInMode.RPCloud)
                {
                    info._email = string.Empty;
                    info._serverAddress = _rpCloundServerAddress;
                    info._username = _userPreference.GetPreferenceValue(PreferenceKey.RPCLOUD_CMA_USER_NAME);
                    info._isIntegratedLogin = false;
                    info._isSavingPassword = false;
                    // A missing preference leaves saving off instead of passing null to
                    // bool.Parse.
                    if(_userPreference.GetPreferenceValue(PreferenceKey.IS_SAVING_RPCLOUD_CMA_PASSWORD)!=null)
                    {
                        info._isSavingPassword = bool.Parse(_userPreference.GetPreferenceValue(PreferenceKey.IS_SAVING_RPCLOUD_CMA_PASSWORD));
                    }

                    if (info._isSavingPassword)
                    {
                        // Saved passwords are kept encrypted in preferences and decrypted here for
                        // use.
                        info._password = AESCryptoUtil.Decrypt(_userPreference.GetPreferenceValue(PreferenceKey.RPCLOUD_CMA_PASSWORD));
                    }
                    else
                    {
                        info._password = _unsavedPassword;
                    }
                    info._signinMode = CMASignInMode.RPCloud;
                }
                else if (mode == CMASignInMode.Enterprise)
                {
                    // Enterprise mode also reads the email, which lets the server address be
                    // resolved by DNS.
                    info._email = _userPreference.GetPreferenceValue(PreferenceKey.CMA_EMAIL);
                    info._serverAddress = _userPreference.GetPreferenceValue(PreferenceKey.CMA_SERVER_ADDRESS);
                    info._username = _userPreference.GetPreferenceValue(PreferenceKey.CMA_USER_NAME);
                    info._isIntegratedLogin = false;
                    if (_userPreference.GetPreferenceValue(PreferenceKey.CMA_INTEGRATED_LOGIN) != null)
                    {
                        info._isIntegratedLogin = bool.Parse(_userPreference.GetPreferenceValue(PreferenceKey.CMA_INTEGRATED_LOGIN));
                    }

                    info._isSavingPassword = false;
                    if(_userPreference.GetPreferenceValue(PreferenceKey.IS_SAVING_CMA_PASSWORD)!=null)
                        info._isSavingPassword = bool.Parse(_userPreference.GetPreferenceValue(PreferenceKey.IS_SAVING_CMA_PASSWORD));
                    if (info._isSavingPassword)
                    {
                        info._password = AESCryptoUtil.Decrypt(_userPreference.GetPreferenceValue(PreferenceKey.CMA_PASSWORD));
                    }
                    else
                    {
                        info._password = _unsavedPassword;
                    }
                    info._signinMode = CMASignInMode.Enterprise;
                }

                return info;
            }
        }

        /// <summary>
        /// A missing or unparsable mode preference falls back to Enterprise.
        /// </summary>
        private CMASignInMode GetCurrentSigninMode()
        {
            string curMode = _userPreference.GetPreferenceValue(PreferenceKey.CMA_SIGN_IN_MODE);
            CMASignInMode mode = CMASignInMode.Enterprise;
            if (!Enum.TryParse<CMASignInMode>(curMode, out mode))
            {
                // TryParse sets the out value to the enum default on failure, so Enterprise is
                // assigned again here.
                mode = CMASignInMode.Enterprise;
            }
            return mode;
        }

        private bool IsCmaAddressInfoComplete(SigninInfo info)
        {
            string addr;
            int port;
            // Since && binds tighter than ||, this is true when a non-empty email resolves (a DNS
            // query on every call) or a server address is set; an unresolvable email still passes
            // if a server address exists.
            if (!string.IsNullOrEmpty(info._email) && ResolveCMAAddressByEmail(info._email, out addr, out port) == 0
                || !string.IsNullOrEmpty(info._serverAddress))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool IsCmaUserInfoComplete(SigninInfo info)
        {
            // Integrated login uses the Windows account, so no user name or password is needed.
            if (info._isIntegratedLogin)
            {
                return true;
            }
            else
            {
                if (!string.IsNullOrEmpty(info._username) && !string.IsNullOrEmpty(info._password))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// check cma server address setting, use email firstly
        /// </summary>
        private bool GetCmaServerAddress(out string serverAddress, out int port)
        {
            bool bRet = false;
            serverAddress = null;
            // Port 443 is the default when the stored server address is used.
            port = 443;

            // Each access to CurrentSavedSigninInfo rebuilds it from preferences. A failed
            // resolution leaves serverAddress empty and port -1, which the next branch overwrites.
            if (!string.IsNullOrEmpty(this.CurrentSavedSigninInfo._email) && (this.ResolveCMAAddressByEmail(this.CurrentSavedSigninInfo._email, out serverAddress, out port) == 0))
            {
                bRet = true;
            }
            else if (!string.IsNullOrEmpty(this.CurrentSavedSigninInfo._serverAddress))
            {
                serverAddress = CurrentSavedSigninInfo._serverAddress;
                // Resets the port because a failed email resolution above may have left it at -1.
                port = 443;
                bRet = true;
            }
            else
            {
                bRet = false;
            }

            return bRet;
        }

        private LoginInfo GatherLoginInfo()
        {
            string serverAddress; int port;
            LoginInfo info = null;
            // Short-circuit evaluation skips the address lookup when user details are incomplete;
            // in either failing case the method returns null.
            if (this.IsCmaUserInfoComplete(CurrentSavedSigninInfo) && this.GetCmaServerAddress(out serverAddress, out port))
            {
                info = new LoginInfo();
                info.serverType = ServerType.CMA;
                info.deviceType = "RP_DESKTOP";
                info.model = "Dratavia RealPresence Desktop for Windows";
                info.version = System.Windows.Forms.Application.ProductVersion;
                info.serverAddress = serverAddress;
                info.port = port;
                if (CurrentSavedSigninInfo._isIntegratedLogin)
                {
                    info.serialNumber = ProvisionGuidGenerator.GetSerialNumber(string.Format(@"{0}\{1}", System.Environment.UserDomainName, System.Environment.UserName));
                    info.userName = string.Empty;
                    info.password = string.Empty;
                }
                else
                {
                    info.serialNumber = ProvisionGuidGenerator.GetSerialNumber(CurrentSavedSigninInfo._username);
                    info.userName = CurrentSavedSigninInfo._username;
                    // The password is encrypted before it goes into LoginInfo; the plain value
                    // stays in SigninInfo.
                    info.password = AESCryptoUtil.Encrypt(CurrentSavedSigninInfo._password);
                }
            }

            return info;
        }

        public bool InitCMAServerConnection()
        {
            // Startup receives the LoginInfo even when it is null, and its result is returned
            // unchanged.
            bool ret = ModuleContext.Instance.CMAConnectionManager.Startup(GatherLoginInfo());

            return ret;
        }

        #endregion
        
    }

    /// <summary>
    /// Plain data holder for one set of sign-in details, filled by CurrentSavedSigninInfo or by
    /// callers.
    /// </summary>
    public class SigninInfo
    {
        public string _email;
        public string _serverAddress;
        public string _username;
        public string _password;
        public bool _isIntegratedLogin;
        public bool _isSavingPassword;
        public CMASignInMode _signinMode;

        /// <summary>
        /// Returns a new instance with a copy of each string and the same flag and mode values.
        /// </summary>
        public SigninInfo clone_info()
        {
            SigninInfo info = new SigninInfo
            {
                _email = string.Copy(this._email),
                _serverAddress = string.Copy(this._serverAddress),
                _username = string.Copy(this._username),
                _password = string.Copy(this._password),
                _isIntegratedLogin = this._isIntegratedLogin,
                _isSavingPassword = this._isSavingPassword,
                _signinMode = this._signinMode
            };
            return info;
        }
    }


}
