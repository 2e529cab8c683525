/*
 * Pops a topmost, taskbar-less window into the bottom-right corner of the work area and binds it
 * to a fresh IncomingCallPopupWindowModel. Accept closes it and restores the main window when
 * needed, while Reject only closes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// IncomingCallPopupWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IncomingCallPopupWindow : System.Windows.Window
    {
        public IncomingCallPopupWindow()
        {
            InitializeComponent();
            doBinding();
            // WorkArea excludes the taskbar; Width and Height must be set in XAML, since an auto
            // size would leave them NaN here.
            System.Windows.Rect WorkingArea = System.Windows.SystemParameters.WorkArea;
            Left = WorkingArea.Right - this.Width;
            Top = WorkingArea.Bottom - this.Height;
            Topmost = true;
            ShowInTaskbar = false;
        }

        private void doBinding()
        {
            RealPresenceDesktop.ViewModel.IncomingCallPopupWindowModel model = new RealPresenceDesktop.ViewModel.IncomingCallPopupWindowModel();
            this.DataContext = model;
        }


        private void AcceptBtn_Click(object sender, RoutedEventArgs e)
        {
           this.Close();
           // After accepting, the main window is brought back if it is hidden or minimized so the
           // call can be seen.
           var window = Utilities.ViewUtils.WPFWindow();
           if (window.Visibility != Visibility.Visible || window.WindowState == WindowState.Minimized)
           {
               window.restoreWindow();
           }
        }

        private void RejectBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
