/*
 * Sign-in page that takes the main window's central panel slot and leaves it once the CMA server
 * connection reports Connected. The constructor sets a new RPCloudSignInPanelViewModel as
 * DataContext. It also subscribes to the connection status event and to visibility changes of the
 * panel and of coverImage. When the status becomes Connected while the window's cloudSignInView is
 * the central panel, that panel is closed and the scenario selection view and nav bar are shown.
 * The progress indicator spins only while coverImage is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.Setting;
using System.Windows.Media.Animation;

using RealPresenceDesktop.Model.ServerConnectionManage;

namespace RealPresenceDesktop.View.Setting
{
    /// <summary>
    /// RPCloudSignInPanel.xaml 的交互逻辑
    /// </summary>
    public partial class RPCloudSignInPanel : UserControl
    {
        public RPCloudSignInPanel()
        {
            LogManager.Debug("CloudSignInPanel start!");
            InitializeComponent();
            doDataBinding();
            registerEvent();
            registeProgressBar();
        }

        private void doDataBinding()
        { 
            DataContext = new RPCloudSignInPanelViewModel();
        }

        private void registerEvent()
        {
            LogManager.Debug("CloudSignInPanel::registerEvent start!");
            // Status events are handled whenever they fire, and CMAStatusChanged checks which
            // panel is central before it acts.
            ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.ConnectionStatusChanged += cmaConnectionStatusChanged;
            this.IsVisibleChanged += SignInPanel_IsVisibleChanged;
            this.Loaded += SignInPanel_Loaded;
            coverImage.IsVisibleChanged += coverImage_IsVisibleChanged;
        }

        void SignInPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            LogManager.Debug("CloudSignInPanel::SignInPanel_IsVisibleChanged start!");
            // This reads Visibility rather than the event's new value. While the panel is visible,
            // Enter activates registeBtn as the default button.
            if (this.Visibility == Visibility.Visible)
            {
                registeBtn.IsDefault = true;
            }
        }

        void coverImage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The spinner follows coverImage: each show starts a fresh rotation and each hide
            // removes the running one.
            if (coverImage.Visibility == Visibility.Visible)
                startRotation();
            else
                stopRotation();
        }

        private void SignInPanel_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void setViewLayout()
        {
            WPFWindow wfw = ViewUtils.WPFWindow();

            // A fixed 800 x 540 base size is converted to shell coordinates and applied as the
            // panel's size.
            System.Windows.Size nativeSize = new System.Windows.Size(800, 540);
            System.Windows.Size shellSize = new System.Windows.Size();
            ViewUtils.ConvertCoordinatesEx(nativeSize, ref shellSize);

            this.Width = shellSize.Width;
            this.Height = shellSize.Height;
        }
        //listen to CMA connection status change, if it's connected, return to the former page
        private void cmaConnectionStatusChanged(object sender, EventArgs e)
        {
            CMAStatusChanged();
        }
        //return to the former page when CMA connected successfully
        public void CMAStatusChanged()
        {
            LogManager.Debug("CloudSignInPanel::CMAStatusChanged start!");
            // Acts only on Connected, and only when the window's cloudSignInView is the current
            // central panel. Any other status or page leaves the UI unchanged.
            if (ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == ServerConnectionStatus.Connected)
            {
                if (ViewUtils.WPFWindow().CentralPanel != null && ViewUtils.WPFWindow().CentralPanel == ViewUtils.WPFWindow().cloudSignInView)
                {
                    ViewUtils.CloseCentralPanel();
                    // Signed in: on to the choice between calling and pairing (or the remembered one).
                    ViewUtils.WPFWindow().selectScenarioView.ShowPanel();
                    ViewUtils.ShowNavBar(true, false);
                }
            }
            LogManager.Debug("CloudSignInPanel::CMAStatusChanged end!");
        }

        private void registeProgressBar()
        {
            LogManager.Debug("SignInPanel::registeProgressBar start!");
        }

        private void startRotation()
        {
            // Each call replaces signInProgressBar's transform with a new RotateTransform that
            // turns 0 to 360 degrees around the centre every 500 ms, forever.
            RotateTransform rt = new RotateTransform();
            signInProgressBar.RenderTransform = rt;
            signInProgressBar.RenderTransformOrigin = new Point(0.5, 0.5);
            double duration = 500;
            RPDDoubleAnimation da = new RPDDoubleAnimation();
            da.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            da.From = 0;
            da.To = 360;
            da.RepeatBehavior = RepeatBehavior.Forever;
            rt.BeginAnimation(RotateTransform.AngleProperty, da);
        }

        private void stopRotation()
        {
            // Passing null to BeginAnimation removes the animation from AngleProperty, and the
            // angle returns to its base value.
            RotateTransform rt = signInProgressBar.RenderTransform as RotateTransform;
            if(rt!=null)
            rt.BeginAnimation(RotateTransform.AngleProperty, null);
        }

        public void ShowPanel()
        {
            WPFWindow window = ViewUtils.WPFWindow();
            // Claims the central panel only when the slot is empty; if another panel holds it,
            // nothing changes.
            if (window.CentralPanel == null)
            {
                window.CentralPanel = this;
                this.Visibility = Visibility.Visible;
            }
        }

        public void ClosePanel()
        {
            WPFWindow window = ViewUtils.WPFWindow();
            // Releases the slot only when an RPCloudSignInPanel holds it.
            if (window.CentralPanel != null && window.CentralPanel is RPCloudSignInPanel)
            {
                this.Visibility = Visibility.Hidden;
                window.CentralPanel = null;
            }
        }

        /// <summary>
        /// ShowViewAndDeactiveDialpad
        /// shows the sign-in page and hides the sidebar
        /// </summary>
        public void ShowViewAndDeactiveDialpad()
        {
            // CentralPanel is set to this directly, so the ShowPanel call that follows finds the
            // slot taken and does nothing. The page is shown whatever held the slot before, the
            // registration error message is reset to hidden, and the sidebar is hidden.
            WPFWindow window = ViewUtils.WPFWindow();
            this.Visibility = Visibility.Visible;
            ((RPCloudSignInPanelViewModel)DataContext).RegisteErrorMsgVisibility = Visibility.Hidden;
            window.CentralPanel = this;
            ShowPanel();
            ViewUtils.ShowSidebar(false);
        }

        private void homeBtn_Click(object sender, RoutedEventArgs e)
        {
            WPFWindow window = ViewUtils.WPFWindow();
            // Only this page is hidden here; window.CentralPanel is not changed in this handler.
            this.Visibility = Visibility.Hidden;
            ViewUtils.WPFWindow().entranceView.ShowPanel();
        }
    }
}
