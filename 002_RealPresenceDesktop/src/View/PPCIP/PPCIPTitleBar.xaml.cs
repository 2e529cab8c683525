/*
 * Unpair control in the PPCIP title bar. The unpair button swaps itself for a yes/no confirmation.
 * Yes sends a disconnect command, disconnects the shared manager's PPCIP link unless already
 * Disconnected, hides the password box and clears the hint bar. Either answer restores the button.
 */
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.PPCIP;
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.Model.SmartPairing;

namespace RealPresenceDesktop.View.PPCIP
{
    /// <summary>
    /// Interaction logic for PPCIPTitleBar.xaml
    /// </summary>
    public partial class PPCIPTitleBar : UserControl
    {

        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();

        public PPCIPTitleBar()
        {
            InitializeComponent();
        }

        public PPCIPBackgroundViewModel ViewModel
        {
            // Null unless something outside this control sets the DataContext to a
            // PPCIPBackgroundViewModel, because the constructor never sets it.
            get { return this.DataContext as PPCIPBackgroundViewModel; }
        }

        

        private void unpairButton_Click(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed keeps the button's layout space while the confirmation
            // is shown.
            unpairButton.Visibility = Visibility.Hidden;
            unpairConfirmStackPanel.Visibility = Visibility.Visible;
        }

        private void yesButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled before the command is sent; this class never re-enables it.
            this.ViewModel.IsDisconnectButtonEnabled = false;
            
            // send an unpair message
            this.ViewModel.SendDisconnectCommand();
            if (smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentConnectionStatus != RoomDeviceConnectionStatus.Disconnected)
            {
                smartPairingUIMgr.SmartPairingManager.PPCIP.Disconnect();
            }

            // hide password box
            if (ViewUtils.WPFWindow().ppcipBackground.ppcipPasswdInputBox.Visibility == Visibility.Visible)
            {
                ViewModel.PPCIPPasswdInputBoxVisibility = Visibility.Hidden;
            }

            // Clears the hint text before fading the bar out.
            ViewUtils.WPFWindow().ppcipBackground.hintBar.ShowHint("", false, false);
            ViewUtils.WPFWindow().ppcipBackground.hintBar.fadeOut();
            unpairButton.Visibility = Visibility.Visible;
            unpairConfirmStackPanel.Visibility = Visibility.Collapsed;
        }

        private void noButton_Click(object sender, RoutedEventArgs e)
        {
            unpairButton.Visibility = Visibility.Visible;
            unpairConfirmStackPanel.Visibility = Visibility.Hidden;
        }

        
    }
}
