/*
 * Shows the CMA sign-in state inside settings: a sign-in button while disconnected, or the
 * signed-in email, server and user name with a sign-out button while connected. It subscribes to
 * CMA connection status changes when constructed and swaps the two views on each change. Both
 * buttons hide the settings panel and open the sign-in view; sign-out also logs out, sets
 * ENABLE_CMA to false and stops the camera.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.Model.CMAIntegration;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.ServerConnectionManage;

namespace RealPresenceDesktop.View.Setting
{
    /// <summary>
    /// Interaction logic for SigninInSettings.xaml
    /// </summary>
    public partial class SigninInSettings : UserControl
    {
        /// <summary>
        /// Holds the full email when it is too long to show. It is rebuilt on each refresh and
        /// dropped when the email fits.
        /// </summary>
        private ToolTip tooltipEmail = null;

        public SigninInSettings()
        {
            LogManager.Debug("SigninInSettings start!");
            InitializeComponent();
            registerEvents();
        }

        private void registerEvents()
        {
            LogManager.Debug("SigninInSettings::registerEvents start!");
            ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.ConnectionStatusChanged += OnCmaServerConnectionStatusChanged;
        }

        private void OnCmaServerConnectionStatusChanged(object sender, EventArgs e)
        {
            LogManager.Debug("SigninInSettings::OnCmaServerConnectionStatusChanged start!");
            OnConnectionStatusChanged();
        }

        private void OnConnectionStatusChanged()
        {
            LogManager.Debug("SigninInSettings::OnConnectionStatusChanged start!");
            IServerConnectionStatusIndicator CMAServerIndicator = ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus;

            // The account details are read from preferences only while connected, so they reflect
            // the current sign-in.
            if (CMAServerIndicator.Status == ServerConnectionStatus.Connected)
            {
                signInViewInSettings.Visibility = Visibility.Hidden;
                signOutViewInSettings.Visibility = Visibility.Visible;
                this.ShowSignInfo();
            }
            else
            {
                signInViewInSettings.Visibility = Visibility.Visible;
                signOutViewInSettings.Visibility = Visibility.Hidden;
            }
        }
        
        private void SignInBtnClick(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("SigninInSettings::SignInBtnClick start!");
            ShowSignInView();
        }

        private void SignOutBtnClick(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("SigninInSettings::SignOutBtnClick start!");
            // The sign-in view is shown before logout, and the preference change and camera stop
            // follow.
            ShowSignInView();
            ModuleContext.Instance.CmaSigninAssistant.Logout();
            ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENABLE_CMA).ChangeValueAndNotify(false.ToString(), null);
            PreferenceNotificationMediatorManager.Instance.NotifyChanges();
            ViewUtils.WPFWindow().StopCamera();
        }

        private void ShowSignInView()
        {
            SettingPanel settingPanel = (SettingPanel)ViewUtils.WPFWindow().FindName("settingPanel");
            // Hides the settings panel by Visibility only, so ClosePanel does not run: the central
            // slot is not cleared and PanelClosed is not raised.
            settingPanel.Visibility = Visibility.Hidden;
            SignInPanel signInView = (SignInPanel)ViewUtils.WPFWindow().FindName("signInView");
            signInView.showSignInViewAndDeactiveDialpad();
        }
        private void ShowSignInfo()
        {
            ISettingRetriever preferenceRetriever = ModuleContext.Instance.UserPreferenceRetriever;

            String email = preferenceRetriever.GetPreferenceValue(PreferenceKey.CMA_EMAIL);
            String emailShort;
            // Emails longer than 45 characters are cut to 42 characters plus "...", which is
            // exactly 45. For example, a 50-character email shows its first 42 characters, and the
            // tooltip holds all 50.
            if (email != null && email.Length > 45)
            {
                //set emailShort
                emailShort = email.Substring(0, 42) + "...";
                tooltipEmail = new ToolTip();
                tooltipEmail.PlacementTarget = this.email;
                tooltipEmail.Style = FindResource("EmailToolTipStyle") as Style;
                tooltipEmail.HasDropShadow = true;
                tooltipEmail.Content = email;

                this.email.Text = emailShort;
            }
            else
            {
                this.email.Text = email;
                if (tooltipEmail != null)
                {
                    tooltipEmail.PlacementTarget = null;
                }
                tooltipEmail = null;
                this.email.TextDecorations = null;
            }
            
            String server = preferenceRetriever.GetPreferenceValue(PreferenceKey.CMA_SERVER_ADDRESS);
            // Only the part before the first "@" is shown. For example, "host@suffix" becomes
            // "host", and a value without "@" is shown unchanged.
            if (server.IndexOf("@") >= 0)
            {
                server = server.Substring(0, server.IndexOf("@"));
            }
            this.server.Content = server;
            if (preferenceRetriever.GetPreferenceValue(PreferenceKey.CMA_INTEGRATED_LOGIN) != null && 
                bool.Parse(preferenceRetriever.GetPreferenceValue(PreferenceKey.CMA_INTEGRATED_LOGIN)))
            {
                this.username.Content = String.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
            }
            else
            {
                this.username.Content = preferenceRetriever.GetPreferenceValue(PreferenceKey.CMA_USER_NAME);
            }
        }
    }
}
