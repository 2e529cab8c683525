/*
 * Serves as the base for the licence screens: the constructor caches the main window and the
 * license manager, and two commands route the user onward. Continue reads the shared static
 * STATUS_FIELD and, for 0, 2, 4 or 5, leaves the licence panel for pairing mode. Any other value,
 * including the initial -100, goes to the scenario selection panel. Sign-in hides the licence
 * panel and opens the sign-in view at its email stage.
 */
using System.Windows;
using RealPresenceDesktop.ViewCommands;
using RealPresenceDesktop.Utilities;
using System.Windows.Input;
using RealPresenceDesktop.View;
using RealPresenceDesktop.Model.LicenseManage;
using RealPresenceDesktop.View.Setting;

namespace RealPresenceDesktop.ViewModel.Licence
{
    public class LicenceViewModelBase : ViewModelBase
    {
        public WPFWindow wpfWindow;
        public ILicenseManager licenceMgr;

        public LicenceViewModelBase()
            : base()
        {
            initParameter();
        }

        private void initParameter()
        {
            wpfWindow = ViewUtils.WPFWindow();
            licenceMgr = ModuleContext.Instance.LicenseManager;
        }

        /// <summary>
        /// A new RelayCommand is created on every read.
        /// </summary>
        public ICommand Continue_Command
        {
            get
            {
                return new RelayCommand(param => doContinue());
            }
        }

        private void doContinue()
        {
            if (STATUS_FIELD == 5 ||
                STATUS_FIELD == 2 ||
                STATUS_FIELD == 0 ||
                STATUS_FIELD == 4)
            {
                if (null != wpfWindow.licencePanel)
                {
                    wpfWindow.licencePanel.Visibility = Visibility.Hidden;
                }

                // Both branches first hide the licence panel and close the central panel; they
                // differ in sidebar, pairing mode and the second nav bar flag.
                ViewUtils.CloseCentralPanel();
                ViewUtils.ShowPairModeSideBar();
                ViewUtils.WPFWindow().SetPairingMode(true);
                ViewUtils.ShowNavBar(true, true);

            }
            else
            {
                if (null != wpfWindow.licencePanel)
                {
                    wpfWindow.licencePanel.Visibility = Visibility.Hidden;
                }
                ViewUtils.CloseCentralPanel();

                ViewUtils.ShowSidebar(false);
                ViewUtils.WPFWindow().selectScenarioView.ShowPanel();
                ViewUtils.ShowNavBar(true, false);
            }
        }
        
        public ICommand SignIn_Command
        {
            get
            {
                return new RelayCommand(param => doSignIn());
            }
        }

        private void doSignIn()
        {
            if (null != wpfWindow.licencePanel)
            {
                wpfWindow.licencePanel.Visibility = Visibility.Hidden;
            }

            // The element named "signInView" must be a SignInPanel; any other type makes the cast
            // throw.
            SignInPanel signInView = (SignInPanel)ViewUtils.WPFWindow().FindName("signInView");
            signInView.showSignInDetailsView(SignInStage.EmailStage);
            signInView.showSignInViewAndDeactiveDialpad();
        }

        public static int STATUS_FIELD = -100;
        public static string PROPERTY_FIELD = "";
    }
}
