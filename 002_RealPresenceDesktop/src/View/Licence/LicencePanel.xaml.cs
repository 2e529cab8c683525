/*
 * Hosts the licence screen. At construction it copies the licence status and property into static
 * fields of LicenceViewModelBase, fills its container with an error or trial child view chosen by
 * the status code, and starts an endless spinning indicator. ShowPanel makes it the main window's
 * central panel, and ClosePanel detaches it. When ClosePanel is told activation succeeded, it sets
 * the shared licence status to 3, the code that maps to the trial view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.ViewModel.Licence;

namespace RealPresenceDesktop.View.Licence
{
    /// <summary>
    /// LicencePanel.xaml 的交互逻辑
    /// </summary>
    public partial class LicencePanel : UserControl
    {
        private WPFWindow win;

        public LicencePanel(LicenseStatus licenceStatus)
        {
            InitializeComponent();

            // Runs before initChildrenView, so the static status fields are set before any child
            // view is created.
            doBinding(licenceStatus);
            win = ViewUtils.WPFWindow();
            initChildrenView(licenceStatus.status);
            registerEvents();
            registeProgressBar();
        }

        private void doBinding(LicenseStatus licenceStatus)
        {
            LicenceViewModelBase vm = new LicenceViewModelBase();
            // These are static, so every LicenceViewModelBase shares them, and constructing
            // another LicencePanel overwrites them.
            LicenceViewModelBase.STATUS_FIELD = licenceStatus.status;
            LicenceViewModelBase.PROPERTY_FIELD = licenceStatus.property;
            this.DataContext = vm;
        }

        /// <summary>
        /// Register Events
        /// </summary>
        private void registerEvents()
        {
            this.Loaded += LicencePanel_Loaded;
        }

        /// <summary>
        /// 加载进度条动画
        /// </summary>
        private void registeProgressBar()
        {
            LogManager.Debug("LicencePanel::registeProgressBar start!");

            RotateTransform rotateTransform1 = new RotateTransform();
            this.progressBar.RenderTransform = rotateTransform1;
            // The centre origin (0.5, 0.5) makes the indicator spin in place instead of around its
            // top-left corner.
            this.progressBar.RenderTransformOrigin = new Point(0.5, 0.5);

            double delay = 500;
            RPDDoubleAnimation doubleAnimation1 = new RPDDoubleAnimation();
            doubleAnimation1.Duration = new Duration(TimeSpan.FromMilliseconds(delay));
            doubleAnimation1.From = 0;
            doubleAnimation1.To = 360;
            // One full 0 to 360 degree turn every 500 ms, repeated until the animation is replaced
            // or removed.
            doubleAnimation1.RepeatBehavior = RepeatBehavior.Forever;
            rotateTransform1.BeginAnimation(RotateTransform.AngleProperty, doubleAnimation1);
        }

        void LicencePanel_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Scales the 800x540 design size into current window coordinates through
        /// ConvertCoordinatesEx and applies the result as this panel's size.
        /// </summary>
        void setViewLayout()
        {
            WPFWindow win = ViewUtils.WPFWindow();
            Size orginalSize = new Size(800, 540);
            Size currentSize = new Size();
            ViewUtils.ConvertCoordinatesEx(orginalSize, ref currentSize);
            Width = currentSize.Width;
            Height = currentSize.Height;
        }

        /// <summary>
        /// 初始化子视图
        /// </summary>
        public void initChildrenView(int state)
        {
            // Clearing first means a repeated call replaces the child view instead of stacking a
            // second one.
            container.Children.Clear();

            // Codes 0, 2, 4 and 5 show the error view, and 1 and 3 show the trial view; any other
            // code leaves the container empty.
            switch (state)
            {
                case 0:
                case 2:
                case 4:
                case 5:
                    LicenceErrorPanel licenceErrorPanel = new LicenceErrorPanel();
                    container.Children.Add(licenceErrorPanel);
                    break;
                case 1:
                case 3:
                    LicenceTrialPanel licenceTrialPanel = new LicenceTrialPanel();
                    container.Children.Add(licenceTrialPanel);
                    break;
            }
        }


        /// <summary>
        /// 显示界面
        /// </summary>
        public void ShowPanel()
        {
            WPFWindow win = ViewUtils.WPFWindow();
            Visibility = Visibility.Visible;
            win.CentralPanel = this;
        }

        /// <summary>
        /// 关闭激活界面
        /// </summary>
        public void ClosePanel(bool LicenseSuccess)
        {
            WPFWindow win = ViewUtils.WPFWindow();
            // The test is on the type, so any LicencePanel that is central causes this instance to
            // be hidden and removed from rootCanvas.
            if (win.CentralPanel != null && win.CentralPanel is LicencePanel)
            {
                Visibility = Visibility.Hidden;
                win.rootCanvas.Children.Remove(this);
                win.CentralPanel = null;
            }
            // The status is set even when no licence panel was central and nothing was detached.
            if (LicenseSuccess)
                ViewUtils.LicenseStatus.status = 3; //If close from licensePanel, license has been activated
        }
    }
}
