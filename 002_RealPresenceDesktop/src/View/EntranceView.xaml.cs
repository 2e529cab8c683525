/*
 * Shows the entry screen where the user picks an enterprise, individual or cloud sign-in mode and
 * then moves on to the matching next view. The radio-button handlers record the choice in
 * _selectedMode and swap the description text, and the button click dispatches on that choice to
 * one of three sign-in helpers. Each helper hides this panel, asks the main window to build the
 * next view, and stores the mode as 1, 2 or 3 in both ModuleContext and the ENTRANCE_MODE
 * preference. It then sets the sidebar status visibility and tells the dial pad view model to
 * refresh. ShowPanel installs the control as the window's central panel with the sidebar hidden,
 * and ClosePanel removes it again.
 */
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.ViewModel;
using System.Diagnostics;
using System.Windows.Navigation;

namespace RealPresenceDesktop.View {
    /// <summary>
    /// EntranceView.xaml 的交互逻辑
    /// </summary>
    public partial class EntranceView : UserControl {

        /// <summary>
        /// Stays Nothing until one of the three Checked handlers runs, and while it is Nothing the
        /// button click does nothing.
        /// </summary>
        private LoginMode _selectedMode = LoginMode.Nothing;

        /// <summary>
        /// EntranceView
        /// </summary>
        public EntranceView() {
            InitializeComponent();
            registerEvents();
        }

        /// <summary>
        /// ShowPanel
        /// </summary>
        public void ShowPanel() {
            WPFWindow wpfWindow = ViewUtils.WPFWindow();
            ViewUtils.ShowSidebar(false);
            // Setting the window's central panel before making the control visible puts this view
            // in the main area; HidePanel later only hides it and leaves it installed there.
            wpfWindow.CentralPanel = this;
            this.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// HidePanel
        /// </summary>
        public void HidePanel() {
            WPFWindow wpfWindow = ViewUtils.WPFWindow();
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// ClosePanel
        /// </summary>
        public void ClosePanel() {
            WPFWindow wpfWindow = ViewUtils.WPFWindow();
            // Only clears the central panel when it currently holds an EntranceView, so calling
            // this after another view has taken the slot leaves that view in place.
            if (null != wpfWindow.CentralPanel && wpfWindow.CentralPanel is EntranceView) {
                this.Visibility = Visibility.Collapsed;
                wpfWindow.CentralPanel = null;
            }
        }

        /// <summary>
        /// 绑定事件
        /// </summary>
        private void registerEvents() {
            this.Loaded += new RoutedEventHandler(EntranceView_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(EntranceView_SizeChanged);
        }

        private void EntranceView_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Only writes the current size to the console; layout is not adjusted here.
            System.Console.WriteLine(this.Width.ToString() + "   " + this.Height.ToString());
        }

        private void EntranceView_Loaded(object sender, RoutedEventArgs e) {
            setViewLayout();
            // Preselects enterprise, so the enterprise description is the first choice the user
            // sees.
            this.rbEnterprise.IsChecked = true;
        }

        /// <summary>
        /// 设置界面布局
        /// </summary>
        private void setViewLayout() {
            // The fixed 800 by 540 base size goes through ViewUtils.ConvertCoordinatesEx, and the
            // converted result, not the raw numbers, becomes the control's size.
            Size size = new Size(800, 540);
            Size viewSize = new Size();
            ViewUtils.ConvertCoordinatesEx(size, ref viewSize);
            this.Width = viewSize.Width;
            this.Height = viewSize.Height;
        }

        #region Events

        private void Enterprise_Checked(object sender, RoutedEventArgs e) {
            string description = StringUtils.GetString("RPD_ENTRANCE_COMPANYMODE_DESC");
            this.tbDescription.Text = description;
            this.tbCloudHelpLink.Visibility = Visibility.Collapsed;
            _selectedMode = LoginMode.Enterprise;
        }

        private void Individual_Checked(object sender, RoutedEventArgs e) {
            string description = StringUtils.GetString("RPD_ENTRANCE_INDIVIDUALMODE_DESC");
            this.tbDescription.Text = description;
            this.tbCloudHelpLink.Visibility = Visibility.Collapsed;
            _selectedMode = LoginMode.Individual;
        }

        private void Cloud_Checked(object sender, RoutedEventArgs e) {
            string description = StringUtils.GetString("RPD_CLOUD_MODE_DESC");
            this.tbDescription.Text = description;
            // Only the cloud choice shows the help link; the other two handlers collapse it again,
            // so switching away from cloud hides it.
            this.tbCloudHelpLink.Visibility = Visibility.Visible;
            _selectedMode = LoginMode.Cloud;
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            switch (_selectedMode) {
                case LoginMode.Nothing:
                    break;
                case LoginMode.Enterprise:
                    EnterpriseSignIn();
                    break;
                case LoginMode.Individual:
                    IndividualSignIn();
                    break;
                case LoginMode.Cloud:
                    CloudSignIn();
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Helper methods

        private void EnterpriseSignIn() {
            this.HidePanel();

            WPFWindow wpfWindow = ViewUtils.WPFWindow();
            wpfWindow.createLoginView();

            // The numeric codes are 1 for enterprise, 2 for individual and 3 for cloud, and the
            // same digit is written as a string to the ENTRANCE_MODE preference below.
            ModuleContext.Instance.CurrentSigninMode = 1;


            IPreferenceItem entrance = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENTRANCE_MODE);

            entrance.ChangeValueAndNotify("1", null);

            // Enterprise and cloud sign-in show the sidebar status element, while individual
            // sign-in collapses it.
            wpfWindow.siderBar.MainPanel.ViewModel.MyStatusVisibility = System.Windows.Visibility.Visible;
            DialPadPanelViewModel.getDialPadPanelViewModel().NotifyChanges();
        }


        private void IndividualSignIn() {
            this.HidePanel();
            WPFWindow wpfWindow = ViewUtils.WPFWindow();

            ModuleContext.Instance.CurrentSigninMode = 2;

            IPreferenceItem entrance = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENTRANCE_MODE);
            entrance.ChangeValueAndNotify("2", null);


            IPreferenceItem enablecma = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENABLE_CMA);
            // Individual mode also turns the ENABLE_CMA preference off by storing the string
            // "False", which the other two modes leave untouched.
            enablecma.ChangeValueAndNotify(false.ToString(), null);

            // Unlike the other helpers, this one builds its next view, the licence view, only
            // after both preferences have been changed.
            wpfWindow.createLicenceView();
            wpfWindow.siderBar.MainPanel.ViewModel.MyStatusVisibility = System.Windows.Visibility.Collapsed;
            DialPadPanelViewModel.getDialPadPanelViewModel().NotifyChanges();

        }


        private void CloudSignIn() {
            this.HidePanel();

            WPFWindow wpfWindow = ViewUtils.WPFWindow();
            wpfWindow.createCloudSignInView();

            ModuleContext.Instance.CurrentSigninMode = 3;

            IPreferenceItem entrance = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENTRANCE_MODE);

            entrance.ChangeValueAndNotify("3", null);

            wpfWindow.siderBar.MainPanel.ViewModel.MyStatusVisibility = System.Windows.Visibility.Visible;
            DialPadPanelViewModel.getDialPadPanelViewModel().NotifyChanges();

        }

        #endregion

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            // Hands the link's absolute URI to Process.Start, which opens it with the system's
            // default handler, and marking the event handled stops it from being routed further.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
