/*
 * Holds the cloud account for sign-in: the user name, the password and whether the password is
 * kept. The account is filled from stored preferences when the page is built and whenever
 * refreshData is called. Its overrides give the base class three things: the required-field check,
 * how the account is stored, and the SigninInfo for the attempt, which is always in RPCloud mode.
 * The parameterless constructor takes its collaborators from ModuleContext.Instance.
 */
using System;
using RealPresenceDesktop.Model.CMAIntegration;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.ServerConnectionManage;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// The cloud sign-in page: the cloud account's user name and password; the server is the
    /// cloud's own, chosen by the sign-in assistant.
    /// </summary>
    public class RPCloudSignInPanelViewModel : CMASignInViewModelBase
    {
        public RPCloudSignInPanelViewModel()
            : this(ModuleContext.Instance.UserPreferenceRetriever,
                   ModuleContext.Instance.CmaSigninAssistant,
                   ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus)
        {
        }

        public RPCloudSignInPanelViewModel(ISettingRetriever preferenceManager, ICMASigninAssistant signinAssistant, IServerConnectionStatusIndicator cmaStatus)
            : base(preferenceManager, signinAssistant, cmaStatus)
        {
            refreshData();
        }

        /// <summary>
        /// Reads the stored cloud account again.
        /// </summary>
        public void refreshData()
        {
            UserName = ReadPreference(PreferenceKey.RPCLOUD_CMA_USER_NAME);
            IsSavePassword = ReadBoolPreference(PreferenceKey.IS_SAVING_RPCLOUD_CMA_PASSWORD, false);
            // IsSavePassword is set on the line above because it decides whether a stored password
            // is decrypted here or the password is left empty.
            Password = IsSavePassword ? DecryptFromStore(ReadPreference(PreferenceKey.RPCLOUD_CMA_PASSWORD)) : string.Empty;
            // Raised here so a binding reads IsSavePasswordAllowed again after the account is
            // reloaded.
            OnPropertyChanged("IsSavePasswordAllowed");
        }

        protected override string CheckRequiredFields()
        {
            return CheckAccountFields();
        }

        protected override void StoreAccount()
        {
            SetPreference(PreferenceKey.CMA_SIGN_IN_MODE, CMASignInMode.RPCloud.ToString());
            SetPreference(PreferenceKey.RPCLOUD_CMA_USER_NAME, (UserName ?? string.Empty).Trim());
            SetPreference(PreferenceKey.IS_SAVING_RPCLOUD_CMA_PASSWORD, IsSavePassword.ToString());
            // The password is written through EncryptForStore; refreshData reverses it with
            // DecryptFromStore.
            SetPreference(PreferenceKey.RPCLOUD_CMA_PASSWORD, EncryptForStore(Password));
        }

        protected override SigninInfo BuildSigninInfo()
        {
            SigninInfo info = new SigninInfo();
            // Email and server address stay empty because the cloud account names no server here.
            info._email = string.Empty;
            info._serverAddress = string.Empty;
            info._username = (UserName ?? string.Empty).Trim();
            info._password = Password ?? string.Empty;
            info._isIntegratedLogin = false;
            info._isSavingPassword = IsSavePassword;
            info._signinMode = CMASignInMode.RPCloud;
            return info;
        }
    }
}
