using System;
using System.Windows;
using System.Windows.Input;
using RealPresenceDesktop.Model.CMAIntegration;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// What the enterprise and the cloud sign-in pages share: the account fields, the check that
    /// nothing required is empty, storing the account in the preferences (the sign-in assistant
    /// reads it from there), starting the sign-in and following the provisioning server's answer.
    /// While signing in the page is covered; a failure is shown as the error text.
    /// </summary>
    public abstract class CMASignInViewModelBase : ViewModelBase
    {
        protected readonly ISettingRetriever _preferenceManager;
        private readonly ICMASigninAssistant _signinAssistant;
        private readonly IServerConnectionStatusIndicator _cmaStatus;

        private string _userName = string.Empty;
        private string _password = string.Empty;
        private bool _isSavePassword;
        private string _registeErrorMsg = string.Empty;
        private bool _isRegisteErrorMsgVisible;
        private bool _isSigningIn;
        private ICommand _signInCommand;

        protected CMASignInViewModelBase(ISettingRetriever preferenceManager, ICMASigninAssistant signinAssistant, IServerConnectionStatusIndicator cmaStatus)
        {
            _preferenceManager = preferenceManager;
            _signinAssistant = signinAssistant;
            _cmaStatus = cmaStatus;
            if (_cmaStatus != null)
            {
                _cmaStatus.ConnectionStatusChanged += CmaStatus_ConnectionStatusChanged;
            }
        }

        #region Sign-in

        /// <summary>
        /// The text of the first required field that is empty; null when all are filled.
        /// </summary>
        protected abstract string CheckRequiredFields();

        /// <summary>
        /// Writes the account into the preferences the sign-in assistant reads.
        /// </summary>
        protected abstract void StoreAccount();

        /// <summary>
        /// The account as the sign-in assistant takes it.
        /// </summary>
        protected abstract SigninInfo BuildSigninInfo();

        /// <summary>
        /// Checks the fields; when one is missing its message is shown and nothing is sent.
        /// Otherwise the account is stored, provisioning is switched on and the sign-in starts.
        /// Returns whether the sign-in was started.
        /// </summary>
        public bool SignIn()
        {
            string missing = CheckRequiredFields();
            if (missing != null)
            {
                LogManager.Info("{0}::SignIn - required field empty", GetType().Name);
                ShowError(missing);
                return false;
            }

            HideError();
            StoreAccount();
            SetPreference(PreferenceKey.ENABLE_CMA, bool.TrueString);
            PreferenceNotificationMediatorManager.Instance.NotifyChanges();

            IsSigningIn = true;
            LogManager.Info("{0}::SignIn - signing in", GetType().Name);
            _signinAssistant.Login(BuildSigninInfo());
            return true;
        }

        /// <summary>
        /// The sign-in button.
        /// </summary>
        public ICommand SignInCommand
        {
            get
            {
                if (_signInCommand == null)
                {
                    _signInCommand = new RelayCommand(param => SignIn(), param => !IsSigningIn);
                }
                return _signInCommand;
            }
        }

        /// <summary>
        /// The server's answer ends the wait: connected closes the page (the page does that), a
        /// disconnection with an error shows the error.
        /// </summary>
        private void CmaStatus_ConnectionStatusChanged(object sender, EventArgs e)
        {
            if (!IsSigningIn)
            {
                return;
            }
            switch (_cmaStatus.Status)
            {
                case ServerConnectionStatus.Connected:
                    IsSigningIn = false;
                    HideError();
                    break;
                case ServerConnectionStatus.Disconnected:
                    IsSigningIn = false;
                    if (_cmaStatus.ErrorMessage != null && !String.IsNullOrEmpty(_cmaStatus.ErrorMessage.BreifMessage))
                    {
                        ShowError(_cmaStatus.ErrorMessage.BreifMessage);
                    }
                    else
                    {
                        ShowError(StringUtils.GetString("RPD_SIGNIN_FAILED"));
                    }
                    break;
                default:
                    break;
            }
        }

        protected void ShowError(string message)
        {
            RegisteErrorMsg = message;
            IsRegisteErrorMsgVisible = true;
        }

        protected void HideError()
        {
            IsRegisteErrorMsgVisible = false;
        }

        /// <summary>
        /// The message for an empty user name or password; null when both are filled.
        /// </summary>
        protected string CheckAccountFields()
        {
            if (String.IsNullOrEmpty((UserName ?? string.Empty).Trim()))
            {
                return StringUtils.GetString("RPD_SIGNIN_EMPTY_USERNAME");
            }
            if (String.IsNullOrEmpty(Password))
            {
                return StringUtils.GetString("RPD_SIGNIN_EMPTY_PASSWORD");
            }
            return null;
        }

        /// <summary>
        /// Changes a stored preference, adding it when it does not exist yet.
        /// </summary>
        protected void SetPreference(PreferenceKey key, string value)
        {
            StorePreference(_preferenceManager, key, value);
        }

        protected string ReadPreference(PreferenceKey key)
        {
            return ReadString(_preferenceManager, key, string.Empty);
        }

        protected bool ReadBoolPreference(PreferenceKey key, bool defaultValue)
        {
            return ReadBool(_preferenceManager, key, defaultValue);
        }

        /// <summary>
        /// A saved password is kept encrypted; without saving, nothing is kept.
        /// </summary>
        protected string EncryptForStore(string password)
        {
            if (!IsSavePassword || String.IsNullOrEmpty(password))
            {
                return string.Empty;
            }
            return AESCryptoUtil.Encrypt(password);
        }

        protected string DecryptFromStore(string stored)
        {
            if (String.IsNullOrEmpty(stored))
            {
                return string.Empty;
            }
            try
            {
                return AESCryptoUtil.Decrypt(stored) ?? string.Empty;
            }
            catch (Exception ex)
            {
                LogManager.Error("{0}::DecryptFromStore - {1}", GetType().Name, ex.Message);
                return string.Empty;
            }
        }

        #endregion

        #region Properties

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    OnPropertyChanged("UserName");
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
                }
            }
        }

        public bool IsSavePassword
        {
            get { return _isSavePassword; }
            set
            {
                if (_isSavePassword != value)
                {
                    _isSavePassword = value;
                    OnPropertyChanged("IsSavePassword");
                }
            }
        }

        /// <summary>
        /// Whether the user may choose to save the password.
        /// </summary>
        public bool IsSavePasswordAllowed
        {
            get { return ReadBoolPreference(PreferenceKey.ENABLE_SET_SAVE_PASSWORD, true); }
        }

        /// <summary>
        /// Why the last sign-in did not start or failed.
        /// </summary>
        public string RegisteErrorMsg
        {
            get { return _registeErrorMsg; }
            set
            {
                if (_registeErrorMsg != value)
                {
                    _registeErrorMsg = value;
                    OnPropertyChanged("RegisteErrorMsg");
                }
            }
        }

        public bool IsRegisteErrorMsgVisible
        {
            get { return _isRegisteErrorMsgVisible; }
            set
            {
                if (_isRegisteErrorMsgVisible != value)
                {
                    _isRegisteErrorMsgVisible = value;
                    OnPropertyChanged("IsRegisteErrorMsgVisible");
                    OnPropertyChanged("RegisteErrorMsgVisibility");
                }
            }
        }

        /// <summary>
        /// The error text's visibility; Hidden and Collapsed both hide it.
        /// </summary>
        public Visibility RegisteErrorMsgVisibility
        {
            get { return IsRegisteErrorMsgVisible ? Visibility.Visible : Visibility.Hidden; }
            set { IsRegisteErrorMsgVisible = value == Visibility.Visible; }
        }

        /// <summary>
        /// True from starting the sign-in until the server answers.
        /// </summary>
        public bool IsSigningIn
        {
            get { return _isSigningIn; }
            set
            {
                if (_isSigningIn != value)
                {
                    _isSigningIn = value;
                    OnPropertyChanged("IsSigningIn");
                    OnPropertyChanged("CoverImageVisibility");
                }
            }
        }

        /// <summary>
        /// The busy cover over the page while signing in.
        /// </summary>
        public Visibility CoverImageVisibility
        {
            get { return IsSigningIn ? Visibility.Visible : Visibility.Hidden; }
        }

        #endregion
    }
}
