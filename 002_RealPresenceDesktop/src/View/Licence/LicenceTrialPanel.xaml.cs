/*
 * Trial screen shown inside the licence panel's container. Activating swaps this view for a new
 * LicenceInputPanel in the same container. The home button hides the current central panel and
 * shows the entrance view.
 */
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.Licence;

namespace RealPresenceDesktop.View.Licence
{
    /// <summary>
    /// 试用界面
    /// </summary>
    public partial class LicenceTrialPanel : UserControl
    {
        private WPFWindow win;

        public LicenceTrialPanel()
        {
            InitializeComponent();
            win = ViewUtils.WPFWindow();
            doBinding();
        }

        /// <summary>
        /// 数据绑定
        /// </summary>
        private void doBinding()
        {
            LicenceTrialViewModel vm = new LicenceTrialViewModel();
            this.DataContext = vm;
        }

        /// <summary>
        /// 激活[购买激活码按钮事件处理]
        /// </summary>
        private void Active_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
            // Goes through the main window's licencePanel field, so it expects that panel's
            // container to be the one holding this view.
            win.licencePanel.container.Children.Remove(this);

            // A fresh input panel is created on each click, so no input state carries over from an
            // earlier visit.
            LicenceInputPanel licenceInputPanel = new LicenceInputPanel();
            licenceInputPanel.Visibility = Visibility.Visible;
            win.licencePanel.container.Children.Add(licenceInputPanel);
        }

        /// <summary>
        /// 返回主界面
        /// </summary>
        private void homeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Hides whatever panel is central, not only the licence panel, and leaves CentralPanel
            // set before the entrance view is shown.
            if (ViewUtils.WPFWindow().CentralPanel != null)
                ViewUtils.WPFWindow().CentralPanel.Visibility = Visibility.Hidden;
            ViewUtils.WPFWindow().entranceView.ShowPanel();
        }
    }
}
