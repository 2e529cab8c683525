using System;
using RealPresenceDesktop.Model.CMAIntegration;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View.Setting;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// The enterprise sign-in page, in three steps: the e-mail address, from which the
    /// provisioning server is looked up; the server address, typed when the lookup fails; and the
    /// account (or the Windows account with integrated login).
    /// </summary>
    public class SignInPanelViewModel : CMASignInViewModelBase
    {
        private readonly ICMASigninAssistant _signinAssistant;

        private string _email = string.Empty;
        private string _serverAddress = string.Empty;
        private bool _enableIntegratedLogin;
        private bool _isServerAddrReadOnly;
        private bool _isEmailResolved;

        public SignInPanelViewModel()
            : this(ModuleContext.Instance.UserPreferenceRetriever,
                   ModuleContext.Instance.CmaSigninAssistant,
                   ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus)
        {
        }

        public SignInPanelViewModel(ISettingRetriever preferenceManager, ICMASigninAssistant signinAssistant, IServerConnectionStatusIndicator cmaStatus)
            : base(preferenceManager, signinAssistant, cmaStatus)
        {
            _signinAssistant = signinAssistant;
            refreshData();
        }

        /// <summary>
        /// Reads the stored enterprise account again.
        /// </summary>
        public void refreshData()
        {
            Email = ReadPreference(PreferenceKey.CMA_EMAIL);
            ServerAddress = ReadPreference(PreferenceKey.CMA_SERVER_ADDRESS);
            UserName = ReadPreference(PreferenceKey.CMA_USER_NAME);
            EnableIntegratedLogin = ReadBoolPreference(PreferenceKey.CMA_INTEGRATED_LOGIN, false);
            IsSavePassword = ReadBoolPreference(PreferenceKey.IS_SAVING_CMA_PASSWORD, false);
            Password = IsSavePassword ? DecryptFromStore(ReadPreference(PreferenceKey.CMA_PASSWORD)) : string.Empty;
            OnPropertyChanged("IsSavePasswordAllowed");
        }

        /// <summary>
        /// With an e-mail address whose provisioning server can be looked up, the server field
        /// shows the found address and cannot be edited.
        /// </summary>
        public void setServerAddrReadOnlyValue()
        {
            ResolveServerFromEmail();
            IsServerAddrReadOnly = _isEmailResolved;
        }

        /// <summary>
        /// A step is shown: the last error goes. Entering the server step looks the server up from
        /// the e-mail address; a found server is filled in.
        /// </summary>
        public void SetCurrentStage(SignInStage stage)
        {
            HideError();
            if (stage == SignInStage.ServerStatge)
            {
                ResolveServerFromEmail();
                IsServerAddrReadOnly = false;
            }
        }

        private void ResolveServerFromEmail()
        {
            _isEmailResolved = false;
            if (String.IsNullOrEmpty(Email))
            {
                return;
            }
            string resolvedAddress;
            int port;
            if (_signinAssistant.ResolveCMAAddressByEmail(Email.Trim(), out resolvedAddress, out port) == 0 && !String.IsNullOrEmpty(resolvedAddress))
            {
                _isEmailResolved = true;
                ServerAddress = resolvedAddress;
            }
            else
            {
                LogManager.Info("SignInPanelViewModel::ResolveServerFromEmail - no provisioning server found for the e-mail domain");
            }
        }

        protected override string CheckRequiredFields()
        {
            // The server is the one found from the e-mail address or the one typed; with neither
            // the sign-in assistant has nothing to connect to and the page would wait for ever.
            if (String.IsNullOrEmpty((ServerAddress ?? string.Empty).Trim()))
            {
                return StringUtils.GetString("RPD_SIGNIN_EMPTY_SERVER");
            }
            return EnableIntegratedLogin ? null : CheckAccountFields();
        }

        protected override void StoreAccount()
        {
            SetPreference(PreferenceKey.CMA_SIGN_IN_MODE, CMASignInMode.Enterprise.ToString());
            SetPreference(PreferenceKey.CMA_EMAIL, (Email ?? string.Empty).Trim());
            SetPreference(PreferenceKey.CMA_SERVER_ADDRESS, (ServerAddress ?? string.Empty).Trim());
            SetPreference(PreferenceKey.CMA_USER_NAME, (UserName ?? string.Empty).Trim());
            SetPreference(PreferenceKey.CMA_INTEGRATED_LOGIN, EnableIntegratedLogin.ToString());
            SetPreference(PreferenceKey.IS_SAVING_CMA_PASSWORD, IsSavePassword.ToString());
            SetPreference(PreferenceKey.CMA_PASSWORD, EncryptForStore(Password));
        }

        protected override SigninInfo BuildSigninInfo()
        {
            SigninInfo info = new SigninInfo();
            info._email = (Email ?? string.Empty).Trim();
            info._serverAddress = (ServerAddress ?? string.Empty).Trim();
            info._username = (UserName ?? string.Empty).Trim();
            info._password = Password ?? string.Empty;
            info._isIntegratedLogin = EnableIntegratedLogin;
            info._isSavingPassword = IsSavePassword;
            info._signinMode = CMASignInMode.Enterprise;
            return info;
        }

        #region Properties

        public string Email
        {
            get { return _email; }
            set
            {
                if (_email != value)
                {
                    _email = value;
                    OnPropertyChanged("Email");
                }
            }
        }

        public string ServerAddress
        {
            get { return _serverAddress; }
            set
            {
                if (_serverAddress != value)
                {
                    _serverAddress = value;
                    OnPropertyChanged("ServerAddress");
                }
            }
        }

        /// <summary>
        /// Sign in with the Windows account instead of a user name and password.
        /// </summary>
        public bool EnableIntegratedLogin
        {
            get { return _enableIntegratedLogin; }
            set
            {
                if (_enableIntegratedLogin != value)
                {
                    _enableIntegratedLogin = value;
                    OnPropertyChanged("EnableIntegratedLogin");
                }
            }
        }

        public bool IsServerAddrReadOnly
        {
            get { return _isServerAddrReadOnly; }
            set
            {
                if (_isServerAddrReadOnly != value)
                {
                    _isServerAddrReadOnly = value;
                    OnPropertyChanged("IsServerAddrReadOnly");
                }
            }
        }

        #endregion
    }
}
