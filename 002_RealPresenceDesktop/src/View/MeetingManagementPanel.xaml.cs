/*
 * Embeds the cloud meeting web app in a browser control. On Loaded, and whenever the stored cloud
 * account name or password changes, it rebuilds the login URL and navigates to it. When either
 * value is missing it shows a local page with a link to account settings instead. Before each load
 * it installs a JavascriptBridge as the script object, so page script can ask the panel to join a
 * meeting or open settings. JoinMeeting joins the ip, meeting id and passcode with "##" into one
 * multiway call address. A slide-and-fade entry animation is defined for visibility changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Utilities.Animation.Double;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.View
{
    public partial class MeetingManagementPanel : UserControl
    {
        // Used to determine the meeting url and the environment.
        public const string cloudServer = "172.21.105.105";
        /// <summary>
        /// LoadPage fills {0} and {1} with the escaped account email and password.
        /// </summary>
        public const string mainPageUrlFmt = "http://" + cloudServer + "/login?email={0}&pass={1}";
        public const string checkPasswordUrlFmt = "http://" + cloudServer + "/api/auth/verifyUserAccount";
        public const string userAgent = "RealPresenceDesktop";

        public MeetingManagementPanel()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(MeetingManagementPanel_Loaded);
            this.browser.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(this.LoadPageFinished);
        }
        private void MeetingManagementPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            LogManager.Debug("DialPadPanel::IsVisibleChanged enter");

            // Only a change that leaves this control's own Visibility at Visible animates; hiding
            // returns at once.
            if (this.Visibility != Visibility.Visible)
            {
                LogManager.Debug("no need to update ui as not visible, return directly.");
                return;
            }

            var storyboard = new Storyboard();
            double animationTime = 500;

            // 入场时,for丝滑效果,从-width/2动画到0
            var tt = new TranslateTransform(-ActualWidth / 2, 0);
            // The panel starts half its width to the left; a 600-wide panel slides from X = -300
            // to 0.
            this.RenderTransform = tt;
            var animation = new System.Windows.Media.Animation.DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(animationTime)));
            System.Windows.Media.Animation.Storyboard.SetTarget(animation, this);
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(animation, new System.Windows.PropertyPath("RenderTransform.(TranslateTransform.X)"));
            // A deceleration ratio of 1 makes the whole 500 ms ease out, fast at first and slowing
            // to rest.
            animation.DecelerationRatio = 1;
            animation.Completed += (o, e3) =>
            {
                tt = RenderTransform as TranslateTransform;
                var tmp = tt.X;
                // Removing the animation and then writing the final X back as a local value stops
                // the held animation value from overriding later changes to X.
                tt.BeginAnimation(TranslateTransform.XProperty, null);
                tt.X = tmp;
                LogManager.Debug("animation completed.");
            };
            storyboard.Children.Add(animation);
            AnimationUtils.ChangeOpacity(this, 1, null, storyboard, animationTime, null);

            LogManager.Debug("animation start.");

            // Passing true makes the storyboard controllable, with this panel as the containing
            // object.
            storyboard.Begin(this, true);

            LogManager.Debug("DialPadPanel::IsVisibleChanged exit");
        }

        private void LoadPageFinished(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
        }


        void MeetingManagementPanel_Loaded(object sender, RoutedEventArgs e)
        {
            var appContext = ModuleContext.Instance;
            var retriver = appContext.UserPreferenceRetriever;
            // A change to either account preference reloads the page with the new credentials.
            retriver.GetPreferenceItem(PreferenceKey.CLOUD_ACCOUNT_NAME).PreferenceItemChanged += MeetingManagementPanel_PreferenceItemChanged;
            retriver.GetPreferenceItem(PreferenceKey.CLOUD_ACCOUNT_PASSWORD).PreferenceItemChanged += MeetingManagementPanel_PreferenceItemChanged;

            LoadPage();
        }

        void MeetingManagementPanel_PreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            LoadPage();
        }

        private void mpwin_hidedEvent()
        {
        }

        #region functions(public)
        /// <summary>
        /// load web app
        /// </summary>
        public void LoadPage()
        {
            try
            {
                // The bridge is set before navigation, so the loaded page can reach it through
                // window.external.
                browser.ObjectForScripting = new JavascriptBridge(this);
                var appContext = ModuleContext.Instance;
                var retriver = appContext.UserPreferenceRetriever;
                string name = retriver.GetPreferenceValue(PreferenceKey.CLOUD_ACCOUNT_NAME);
                string password = retriver.GetPreferenceValue(PreferenceKey.CLOUD_ACCOUNT_PASSWORD);
                // Null preferences become empty strings, because Uri.EscapeDataString throws on
                // null.
                string meetingUrl = String.Format(mainPageUrlFmt, Uri.EscapeDataString(name ?? ""), Uri.EscapeDataString(password ?? ""));

                // Both name and password must be non-empty to try a login; otherwise the local
                // prompt page is shown.
                if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(password))
                {
                    // The fourth argument holds extra request headers, here a User-Agent line that
                    // identifies the client to the server.
                    browser.Navigate(meetingUrl, null, null, String.Format("User-Agent: {0}", userAgent));
                }
                else
                {
                    // The link calls window.external.GotoSetAccout, which reaches
                    // JavascriptBridge.GotoSetAccout and opens the settings panel.
                    browser.NavigateToString("<html><br/><br/><br/><br/><br/><br/><br/><br/><br/>Click <a href='javascript:void(0)' onclick='javascript:window.external.GotoSetAccout();'>here</a> to set cloud account.</html>");
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and the browser keeps whatever it was showing.
                LogManager.Exception(e);
            }
        }

        public void JoinMeeting(string ip, string meetingId, string passcode, string meetingTitle)
        {
            LogManager.Error("Join meeting with the ip = {0} or meeting = {1}.", ip, meetingId);

            // Only the ip is checked here before the call is placed.
            if (string.IsNullOrEmpty(ip))
            {
                LogManager.Error("The ip or meeting id is empty or null.");
                return;
            }

            // The ip and meeting id are trimmed but the passcode is not; for example " srv ", " 42
            // " and "7" give "srv##42##7".
            ModuleContext.Instance.PlaceCallAssistant.PlaceCall(CallType.RPCS_CT_MULTIWAY, ip.Trim() + "##" + meetingId.Trim() + "##" + passcode, "", false);
        }

        public void GotoSetAccount()
        {
            WPFWindow win = ViewUtils.WPFWindow();
            // Found by its XAML name "settingPanel" in the main window.
            var settingPanel = (RealPresenceDesktop.View.Setting.SettingPanel)win.FindName("settingPanel");
            settingPanel.ShowPanel();
        }
        #endregion
    }
    /// <summary>
    /// COM-visible so the browser control can expose it to page script as window.external; its
    /// method names are the names script must call.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class JavascriptBridge
    {
        /// <summary>
        /// Panel that receives the calls made from script.
        /// </summary>
        private MeetingManagementPanel win;
        public JavascriptBridge(MeetingManagementPanel win)
        {
            this.win = win;
        }
        /// <summary>
        /// Join a specified meeting. (called by cloud.js)
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public void JoinMeeting(string meetingIp, string meetingId, string meetingPasscode, string meetingTitle)
        {
            // Forwards straight to the panel, which checks the ip before placing the call.
            win.JoinMeeting(meetingIp, meetingId, meetingPasscode, meetingTitle);
        }
        [System.Runtime.InteropServices.ComVisible(true)]
        public void GotoSetAccout()
        {
            win.GotoSetAccount();
        }

        [System.Runtime.InteropServices.ComVisible(true)]
        public void LoginSuccessed()
        {

        }
        [System.Runtime.InteropServices.ComVisible(true)]
        public void LoginFailed()
        {
        }

    }
}
